/*
 * Creates and reads documents in the marking service for an inn and certificate. Both public
 * methods check the inn and the certificate name, then call AuthorizationService.LogIn so that
 * HttpCallService finds a bearer token before it sends the request. CreateDocument serializes the
 * document to JSON and sends it Base64-encoded together with a signature of the same JSON,
 * returning the new document id. GetDocumentContent fetches one document with its body and throws
 * DocumentException unless exactly one is returned with an accepted status.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    internal sealed class DocumentService : IDocumentService
    {
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(
            () => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());


        private readonly IServiceFactory serviceFactory;
        public DocumentService(IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }

        public async Task<CreateDocumentResult> CreateDocument<T>(
            T document,
            string inn,
            CertificateConfigModel certificate,
            string productGroup, DocumentType documentType)
        {
            // These config errors are raised before any network call, so a missing inn or
            // certificate name never reaches the login step.
            if (string.IsNullOrEmpty(inn))
            {
                throw new ConfigException("inn can not be empty");
            }
            if (string.IsNullOrEmpty(certificate.Name))
            {
                throw new ConfigException("Name can not be empty");
            }
            await serviceFactory.AuthorizationService.LogIn(inn, certificate).ConfigureAwait(false);

            // The JSON string is produced once and used for both the body and the signature, so
            // the signed text is identical to the sent text. Example: a document serialized as {}
            // goes out as body e30= with the signature computed over {}.
            var serializedDocument = JsonConverter.SerializeToString(document);
            this.log.Value.Info("CreateDocument document json: " + serializedDocument);
            var createDocument = new CreateDocument
            {
                DocumentBody = Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedDocument)),
                Signature = Signer.GetSignedString(serializedDocument, certificate, true),
                Type = documentType
            };
            // Posts to the V3 address with the product group in the query. HttpCallService turns
            // the raw response body into the id and leaves Guid.Empty if the body is not a GUID.
            return await serviceFactory.HttpCallService.PostAsync<CreateDocumentResult, CreateDocument>(createDocument, $"lk/documents/create?pg={productGroup}", BaseAddress.V3, inn, certificate, true).ConfigureAwait(false);
        }

        public async Task<DocumentContent> GetDocumentContent(Guid uuid, string inn, CertificateConfigModel certificate, string productGroup)
        {
            if (string.IsNullOrEmpty(inn))
            {
                throw new ConfigException("inn can not be empty");
            }
            if (string.IsNullOrEmpty(certificate.Name))
            {
                throw new ConfigException("Name can not be empty");
            }
            await serviceFactory.AuthorizationService.LogIn(inn, certificate).ConfigureAwait(false);
            // Uses the V4 address and asks for the document body with body=true; the response is
            // read as a JSON list.
            var documentsContent = await serviceFactory.HttpCallService
                .GetAsync<System.Collections.Generic.List<DocumentContent>>($"doc/{uuid}/info?pg={productGroup}&body=true", BaseAddress.V4, inn, certificate, true).ConfigureAwait(false);
            // The count checks run first so that Single below sees exactly one element. More than
            // one element and no element each raise their own localized message.
            if (documentsContent.Count > 1)
                throw new DocumentException(UIResources.FoundDocumentMoreThanOne, null);
            if (!documentsContent.Any())
                throw new DocumentException(UIResources.DocumentNotFound, null);

            var documentContent = documentsContent.Single();
            // Only these three statuses return the document. Any other status throws with the
            // common error messages joined by semicolons and the body text as the second argument.
            switch (documentContent.Status)
            {
                case DocumentStatus.AwaitingPrintout:
                case DocumentStatus.AllMarksValid:
                case DocumentStatus.WaitForContinuation:
                    break;
                default:
                    throw new DocumentException(string.Join(";", documentContent.CommonErrors.Select(e => e.ErrorMessage)), documentContent.Body.ToString());
            }
            return documentContent;
        }
    }
}
