/*
 * Declares token retrieval, login and token cache reset, each keyed by INN and certificate
 * configuration.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
	internal interface IAuthorizationService
	{ 
		AuthenticationToken GetAuthenticationToken(string inn, CertificateConfigModel certificate);

		Task LogIn(string inn, CertificateConfigModel certificate);

		void DropTokenCache(string inn, CertificateConfigModel certificate);
	}
}
