/*
 * Checks the configured signing certificates and posts a plugin error when one has expired, or a
 * warning when it expires within 30 days. The main certificate is checked whenever it is named,
 * with common-mark or draught-beer texts chosen by the beer-settings flag. The separate
 * common-mark certificate is checked only when it is named and that flag is off.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    public class CommonNotifications
    {
        private readonly ICommonNotificationsDependencies deps;

        private const int DaysBeforeCertificateExpired = 30;

        public CommonNotifications(ICommonNotificationsDependencies deps)
        {
            this.deps = deps;
        }

        public void NotifiedExpiredCertificates()
        {
            var config = deps.ConfigService.Value.GetConfig();
            if (!String.IsNullOrWhiteSpace(config.CertificateName))
                NotifiedExpiredCertificates(config.Certificate, 
                    config.IsUseBeerSettingsInCommonMark ? UIResources.CommonCertificateSoonExpire : UIResources.DraughtBeerCertificateSoonExpire, 
                    config.IsUseBeerSettingsInCommonMark ? UIResources.CommonCertificateExpired : UIResources.DraughtBeerCertificateExpired, 
                    UIResources.NotificationDraftAlcoholPluginName);

            // When the flag is on, the main certificate already stands for common marks, so a
            // second check is skipped.
            if (String.IsNullOrWhiteSpace(config.CertificateNameCommonMark) || config.IsUseBeerSettingsInCommonMark)
                return;

            NotifiedExpiredCertificates(config.CertificateCommonMark, UIResources.CommonMarkCertificateSoonExpire,
                    UIResources.CommonMarkCertificateExpired, UIResources.NotificationCommonMarkPluginName);
        }

        private void NotifiedExpiredCertificates(Core.LocalConfigs.CertificateConfigModel certificateModel, string certificateSoonExpire, string certificateExpired, string pluginName)
        {
            var certificate = Signer.CreateCertificateByNameAndExpiration(certificateModel);
            var now = DateTime.Now;
            // Expired takes precedence; the warning branch runs only for certificates still valid.
            if (now > certificate.ExpirationDate)
            {
                deps.PluginOperations.Value.AddErrorMessage(certificateExpired, pluginName);
            }
            else if (now.AddDays(DaysBeforeCertificateExpired) > certificate.ExpirationDate)
            {
                // Remaining days are rounded into the message, so 12.6 days left shows as 13.
                deps.PluginOperations.Value.AddWarningMessage(
                    String.Format(certificateSoonExpire, Math.Round((certificate.ExpirationDate - now).TotalDays)), pluginName);
            }
        }
    }
}
