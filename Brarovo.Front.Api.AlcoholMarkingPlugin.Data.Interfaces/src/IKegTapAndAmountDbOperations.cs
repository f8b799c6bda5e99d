/*
 * Storage operations for taps and the kegs connected to them, preset amounts, keg product
 * settings, and the Chestny Znak documents tied to commodity marks. A tap record holds the
 * connected keg's product, mark, time, expiration and volume. Documents are read all at once or by
 * mark, moved through states by id, given an EGAIS send state in bulk, and removed by a list of
 * ids.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IKegTapAndAmountDbOperations
    {
        void AddTap(string name);
        void RemoveTap(Guid tapId);
        void EditTapName(Guid tapId, string name);
        /// <summary>
        /// Expiration is an optional int and volume an optional decimal, matching the nullable
        /// Expiration and Volume on the tap record; the call returns a Guid.
        /// </summary>
        Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume);
        /// <summary>
        /// Here expiration is a nullable DateTime rather than AddKegOnTap's int, and the call
        /// returns the Guid of the new record.
        /// </summary>
        Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume);
        void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime connectDateTime, Guid draughtBeerDocumentId);
        void RemoveKegFromTap(Guid tapId);
        IList<ITapKegEntityItem> GetAllKegTaps();
        ITapKegEntityItem GetTapById(Guid id);
        void AddAmount(decimal value);
        void RemoveAmount(Guid amountId);
        IList<IAmountEntityItem> GetAllAmounts();
        IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks);
        IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts();
        /// <summary>
        /// Takes the added and deleted product ids in one call, so the keg product list changes in
        /// both directions at once.
        /// </summary>
        void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts);
        IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos();
        IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos();
        void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts);
        /// <summary>
        /// Each tuple sets IsUse for one menu-item product info, found by its Id.
        /// </summary>
        void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid Id, bool IsUse)> productsUpdates);
        void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration);
        IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments();
        void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState);
        void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId);
        /// <summary>
        /// Sets the state and the error text together; the variant before it sets the state and the
        /// Chestny Znak document id instead.
        /// </summary>
        void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription);
        void UpdateRequestDateTime(Guid documentId);
        /// <summary>
        /// Sets one EGAIS send state on every listed document in a single call.
        /// </summary>
        void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState);
        void RemoveDocuments(IReadOnlyCollection<Guid> documentIds);
        void ClearTapsVolumesAndProducts();
    }
}
