/*
 * Puts the static Signer call behind ISigner, so callers depend on the interface and can be given
 * a substitute.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    public class SignerAdapter : ISigner
    {
        public Certificate CreateCertificateByNameAndExpiration(CertificateConfigModel certificate)
        {
            // Passes the model straight through, with no checks or changes.
            return Signer.CreateCertificateByNameAndExpiration(certificate);
        }
    }
}
