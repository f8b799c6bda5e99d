/*
 * Builds a Certificate from a configured certificate model, behind an interface that can be
 * swapped out.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    public interface ISigner
    {
        Certificate CreateCertificateByNameAndExpiration(CertificateConfigModel certificate);
    }
}
