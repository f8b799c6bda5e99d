/*
 * Warns about signing certificates that have expired or expire within 30 days, posting messages
 * through PluginContext.Operations. The public method reads the local config once, checks the
 * draft certificate, then checks the common-mark certificate unless beer settings are reused for
 * common marking, passing each with its own message texts to the private check.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
	public class CommonNotifications
	{
		private const int DaysBeforeCertificateExpired = 30;

		/// <summary>
		/// Resolved from the container on first use, not at construction.
		/// </summary>
		private readonly Lazy<IConfigService> configService
			= new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

		public void NotifiedExpiredCertificates()
		{
			var localConfig = configService.Value.GetConfig();

			if (!string.IsNullOrWhiteSpace(localConfig.CertificateName))
			{
				// With beer settings reused for common marking, the shared common texts describe
				// this single certificate.
				NotifiedExpiredCertificates(localConfig.Certificate,
					localConfig.IsUseBeerSettingsInCommonMark
						? UIResources.CommonCertificateSoonExpire
						: UIResources.DraughtBeerCertificateSoonExpire,
					localConfig.IsUseBeerSettingsInCommonMark
						? UIResources.CommonCertificateExpired
						: UIResources.DraughtBeerCertificateExpired,
					UIResources.NotificationDraftAlcoholPluginName);
			}

			if (!string.IsNullOrWhiteSpace(localConfig.CertificateNameCommonMark) &&
				!localConfig.IsUseBeerSettingsInCommonMark)
			{
				NotifiedExpiredCertificates(localConfig.CertificateCommonMark,
					UIResources.CommonMarkCertificateSoonExpire,
					UIResources.CommonMarkCertificateExpired,
					UIResources.NotificationCommonMarkPluginName);
			}
		}

		private void NotifiedExpiredCertificates(CertificateConfigModel certificateModel,
			string certificateSoonExpire, string certificateExpired,
			string pluginName)
		{
			var certificate = Signer.CreateCertificateByNameAndExpiration(certificateModel);

			var nowDate = DateTime.Now;

			// An expired certificate gets only the error; returning skips the soon-expire warning.
			if (nowDate > certificate.ExpirationDate)
			{
				PluginContext.Operations.AddErrorMessage(certificateExpired, pluginName);
				return;
			}

			if (nowDate.AddDays(DaysBeforeCertificateExpired) > certificate.ExpirationDate)
			{
				// For example, expiry 10.4 days away rounds to 10, filling the format placeholder.
				PluginContext.Operations.AddWarningMessage(string.Format(certificateSoonExpire, Math.Round((certificate.ExpirationDate - nowDate).TotalDays)), pluginName);
			}
		}
	}
}
