/*
 * Sends documents to Chestny znak and reads them back, after calling LogIn for the INN and
 * certificate. CreateDocument serialises the document and logs the JSON only when its fingerprint
 * is reported as changed. It then posts the base64 body together with a signature.
 * GetDocumentContent requires exactly one matching document and returns it only in three statuses;
 * otherwise it throws with the joined error messages.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    #region referenced namespaces

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Core.Exceptions;
    using Core.Helpers;
    using Core.LocalConfigs;
    using Dependencies;
    using Helpers;
    using Interfaces;
    using Model;
    using Model.Enums;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
    using Results;

    #endregion

    internal sealed class DocumentService : IDocumentService
    {
        private const int MaxRememberedDocuments = 1000;
        private readonly IServiceFactory serviceFactory;
        private readonly IDocumentServiceDependencies deps;

        /// <summary>
        /// Tracks document fingerprints so that repeated documents are not logged again; its
        /// capacity is MaxRememberedDocuments.
        /// </summary>
        private readonly LastLoggedValues loggedDocumentJsons = new LastLoggedValues(MaxRememberedDocuments);

        public DocumentService(IServiceFactory serviceFactory, IDocumentServiceDependencies deps)
        {
            this.serviceFactory = serviceFactory;
            this.deps = deps;
        }

        public async Task<CreateDocumentResult> CreateDocument<T>(T document, string inn,
            CertificateConfigModel certificate, string productGroup, DocumentType documentType)
        {
            if (string.IsNullOrEmpty(inn))
            {
                throw new ConfigException("inn can not be empty");
            }

            // A null certificate throws NullReferenceException here rather than ConfigException.
            if (string.IsNullOrEmpty(certificate.Name))
            {
                throw new ConfigException("Name can not be empty");
            }

            // LogIn makes no requests when a sign-in for this pair finished within the last ten
            // hours.
            await serviceFactory.AuthorizationService.LogIn(inn, certificate).ConfigureAwait(false);

            var json = JsonConverter.SerializeToString(document);
            // The fingerprint combines type, product group, JSON length and string hash, so
            // resending the same document to the same group does not log its JSON again.
            var valueHash = $"{documentType}:{productGroup}:{json.Length}:{json.GetHashCode()}";
            if (loggedDocumentJsons.IsChanged(valueHash, string.Empty))
            {
                deps.Log.Value.Info($"CreateDocument document json: {json}");
            }

            // The body is base64 of the UTF-8 JSON, while the signature is computed over the JSON
            // text itself.
            var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            var signedDocumentJson = Signer.GetSignedString(json, certificate, true);

            var createDocument = new CreateDocument
            {
                DocumentBody = base64String,
                Signature = signedDocumentJson,
                Type = documentType
            };

            // The product group travels in the pg query parameter; the response is deserialised
            // into CreateDocumentResult.
            return await serviceFactory.HttpCallService
                .PostAsync<CreateDocumentResult, CreateDocument>(createDocument, $"lk/documents/create?pg={productGroup}",
                    Model.Enums.BaseAddress.V3, inn, certificate, true).ConfigureAwait(false);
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

            DocumentContent content;

            await serviceFactory.AuthorizationService.LogIn(inn, certificate).ConfigureAwait(false);
            // body=true asks the V4 endpoint to include the document body, which the error path
            // below uses.
            var resp = await serviceFactory.HttpCallService.GetAsync<List<DocumentContent>>($"doc/{uuid}/info?pg={productGroup}&body=true",
                Model.Enums.BaseAddress.V4, inn, certificate, true).ConfigureAwait(false);

            // Together with the empty check, this guarantees that Single below has exactly one
            // element to return.
            if (resp.Count > 1)
            {
                throw new DocumentException(UIResources.FoundDocumentMoreThanOne, null);
            }

            if (!resp.Any())
            {
                throw new DocumentException(UIResources.DocumentNotFound, null);
            }

            content = resp.Single();

            switch (content.Status)
            {
                case DocumentStatus.AcceptedSuccessfully:
                case DocumentStatus.AcceptedWithErrors:
                case DocumentStatus.WaitForContinuation:
                    return content;
                default:
                    // Any other status throws. The message joins each CommonErrors message with
                    // ";", for example "a" and "b" give "a;b", and the body text is passed as the
                    // second argument.
                    throw new DocumentException(
                        string.Join(";", content.CommonErrors.Select(e => e.ErrorMessage)),
                        content.Body.ToString());
            }
        }
    }
}
