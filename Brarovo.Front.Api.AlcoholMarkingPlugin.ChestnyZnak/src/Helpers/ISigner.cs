/*
 * Contract for turning a configured certificate into Certificate details, implemented by
 * SignerAdapter.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    public interface ISigner
    {
        Certificate CreateCertificateByNameAndExpiration(CertificateConfigModel certificate);
    }
}
