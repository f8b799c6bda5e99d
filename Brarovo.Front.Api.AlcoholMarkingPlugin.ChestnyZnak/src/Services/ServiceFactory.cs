/*
 * Creates and holds the authorization, document and HTTP call services, handing each one this
 * factory so they can reach one another through it.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    public sealed class ServiceFactory : IServiceFactory
    {
        public IAuthorizationService AuthorizationService { get; }
        public IDocumentService DocumentService { get; }
        public IHttpCallService HttpCallService { get; }

        internal ServiceFactory(IAuthorizationService authorizationService,
            IDocumentService documentService, IHttpCallService httpCallService)
        {
            AuthorizationService = authorizationService;
            DocumentService = documentService;
            HttpCallService = httpCallService;
        }

        /// <summary>
        /// Services are created in this order and get the factory before it is complete, so while
        /// AuthorizationService is being built, HttpCallService and DocumentService are still null.
        /// </summary>
        public ServiceFactory()
        {
            AuthorizationService = new AuthorizationService(this, new AuthorizationServiceDependencies());
            HttpCallService = new HttpCallService(this, new HttpCallServiceDependencies());
            DocumentService = new DocumentService(this, new DocumentServiceDependencies());
        }
    }
}
