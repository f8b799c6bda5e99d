/*
 * Creates one instance of each service and passes itself to each, so the services reach each other
 * through its properties and share one AuthorizationService token cache. The constructors only
 * store the reference, so the creation order does not matter.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    internal sealed class ServiceFactory : IServiceFactory
    {
        public IAuthorizationService AuthorizationService { get; }
        public IDocumentService DocumentService { get; }
        public IHttpCallService HttpCallService { get; }

        public ServiceFactory()
        {
            AuthorizationService = new AuthorizationService(this);
            HttpCallService = new HttpCallService(this);
            DocumentService = new DocumentService(this);
        }
    }
}
