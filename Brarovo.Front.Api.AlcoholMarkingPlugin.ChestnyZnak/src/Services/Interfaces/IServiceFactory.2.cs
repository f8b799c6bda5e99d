/*
 * Exposes the authorization, document and HTTP call services together.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
	internal interface IServiceFactory
	{
		IAuthorizationService AuthorizationService { get; }

		IDocumentService DocumentService { get; }

		IHttpCallService HttpCallService { get; }
	}
}
