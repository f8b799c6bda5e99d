/*
 * Supplies a lazily created signer whose adapter forwards certificate creation to the static
 * Signer helper, so callers depend on ISigner rather than on the helper. The adapter is built on
 * the first read of Value and reused after that.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class ConfigExtensionsDependencies : IConfigExtensionsDependencies
    {
        public ConfigExtensionsDependencies()
        {
            Signer = new Lazy<ISigner>(() => new SignerAdapter());
        }

        public Lazy<ISigner> Signer { get; }
    }

    public class SignerAdapter : ISigner
    {
        public Certificate CreateCertificateByNameAndExpiration(CertificateConfigModel certificate)
        {
            return Signer.CreateCertificateByNameAndExpiration(certificate);
        }
    }
}
