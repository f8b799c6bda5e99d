/*
 * Routes three document operations, creating a keg filling equipment document, creating an OSU
 * document for a product group, and reading a document's content by guid, to the document service
 * of a factory that each caller builds for itself. The caller adds no checks or state beyond that
 * factory.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;

// ReSharper disable once CheckNamespace

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    internal interface IChestnyZnakCaller
    {
        Task<CreateDocumentResult> CreateKegFillingEquipmentDocument(string code,
            DateTime connectDate,
            DateTime expirationDate);

        Task<CreateDocumentResult> CreateOsuDocument(OsuDocument document, string productGroup);

        Task<DocumentContent> GetDocumentContent(Guid guid, string productGroup);
    }

    internal sealed class ChestnyZnakCaller : IChestnyZnakCaller
    {
        /// <summary>
        /// Built with the instance and never reassigned, so every call on one caller reads its
        /// document service from the same factory.
        /// </summary>
        private readonly IServiceFactory serviceFactory = new ServiceFactory();

        /// <summary>
        /// Results and exceptions pass through unchanged, and ConfigureAwait(false) lets the
        /// continuation run without returning to the captured context.
        /// </summary>
        public async Task<CreateDocumentResult> CreateKegFillingEquipmentDocument(
            string code,
            DateTime connectDate,
            DateTime expirationDate) =>
            await serviceFactory.DocumentService.CreateKegFillingEquipmentDocument(code, connectDate, expirationDate)
                .ConfigureAwait(false);

        public async Task<CreateDocumentResult> CreateOsuDocument(OsuDocument document, string productGroup) =>
            await serviceFactory.DocumentService.CreateOsuDocument(document, productGroup).ConfigureAwait(false);

        public async Task<DocumentContent> GetDocumentContent(Guid guid, string productGroup) =>
            await serviceFactory.DocumentService.GetDocumentContent(guid, productGroup).ConfigureAwait(false);
    }
}
