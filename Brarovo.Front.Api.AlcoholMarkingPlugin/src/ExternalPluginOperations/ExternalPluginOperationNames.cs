/*
 * Holds operation names as public string constants, split by blank lines into subject groups from
 * taps and kegs through documents, product infos, excise stamps, sales and order data to the
 * inventarisation draft. Because they are const, each value is copied into every assembly that
 * refers to it at compile time, so a changed value reaches those assemblies only after they are
 * rebuilt. All values are distinct, and every one except GetLocalReturnVolumes comes from nameof.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    public static class ExternalPluginOperationNames
    {
        /// <summary>
        /// nameof yields the identifier's own text, so AddTap holds "AddTap" and renaming a
        /// constant here also changes its value.
        /// </summary>
        public const string AddTap = nameof(AddTap);
        public const string RemoveTap = nameof(RemoveTap);
        public const string EditTapName = nameof(EditTapName);

        /// <summary>
        /// Keg and tap names; GetAllKegTapsJson is its own constant with its own value, separate
        /// from GetAllKegTaps.
        /// </summary>
        public const string AddKegOnTap = nameof(AddKegOnTap);
        public const string RecreateDraughtBeerDocument = nameof(RecreateDraughtBeerDocument);
        public const string CreateDraughtBeerWithdrawalDocument = nameof(CreateDraughtBeerWithdrawalDocument);
        public const string RemoveKegFromTap = nameof(RemoveKegFromTap);
        public const string GetAllKegTaps = nameof(GetAllKegTaps);
        public const string GetAllKegTapsJson = nameof(GetAllKegTapsJson);
        public const string GetTapById = nameof(GetTapById);

        /// <summary>
        /// Amount names: add, remove and list all.
        /// </summary>
        public const string AddAmount = nameof(AddAmount);
        public const string RemoveAmount = nameof(RemoveAmount);
        public const string GetAllAmounts = nameof(GetAllAmounts);

        /// <summary>
        /// Configuration read and save pair.
        /// </summary>
        public const string GetConfig = nameof(GetConfig);
        public const string SaveConfig = nameof(SaveConfig);

        public const string GetMarkingUsageFlagsJson = nameof(GetMarkingUsageFlagsJson);

        /// <summary>
        /// Document queries: all documents, or those matching a commodity mark.
        /// </summary>
        public const string GetAllDocuments = nameof(GetAllDocuments);
        public const string GetDocumentsByCommodityMark = nameof(GetDocumentsByCommodityMark);

        /// <summary>
        /// Keg alcohol product names, read all and update.
        /// </summary>
        public const string GetAllKegAlcoholProducts = nameof(GetAllKegAlcoholProducts);
        public const string UpdateKegAlcoholProducts = nameof(UpdateKegAlcoholProducts);

        /// <summary>
        /// Menu item product info names for keg and packed beer items, plus updates, a usage flag
        /// update, an expiration change and clearing tap volumes and products.
        /// </summary>
        public const string GetKegMenuItemProductInfos = nameof(GetKegMenuItemProductInfos);
        public const string GetPackedBeerAlcoholMenuItemProductInfos = nameof(GetPackedBeerAlcoholMenuItemProductInfos);
        public const string UpdateMenuItemProductInfos = nameof(UpdateMenuItemProductInfos);
        public const string UpdateMenuItemProductInfosIsUse = nameof(UpdateMenuItemProductInfosIsUse);
        public const string ChangeMenuItemProductInfoExpiration = nameof(ChangeMenuItemProductInfoExpiration);
        public const string ClearTapsVolumesAndProducts = nameof(ClearTapsVolumesAndProducts);

        /// <summary>
        /// Open-for-bottling and excise stamp names, covering opened date, volume checks, strong
        /// alcohol and cocktail liquor product infos, and blocking or changing stamp volumes.
        /// </summary>
        public const string AddOpenForBottling = nameof(AddOpenForBottling);
        public const string GetExciseStampOpenedDate = nameof(GetExciseStampOpenedDate);
        public const string IsEnoughVolume = nameof(IsEnoughVolume);
        public const string GetStrongAlcoholMenuItemProductInfos = nameof(GetStrongAlcoholMenuItemProductInfos);
        public const string GetCocktailLiquorMenuItemProductInfos = nameof(GetCocktailLiquorMenuItemProductInfos);
        public const string GetAllOpenForBottlingEntities = nameof(GetAllOpenForBottlingEntities);
        public const string BlockStrongAlcoholClosedOrderVolumes = nameof(BlockStrongAlcoholClosedOrderVolumes);
        public const string BlockStrongAlcoholCocktailVolumes = nameof(BlockStrongAlcoholCocktailVolumes);
        public const string ChangeExciseStampVolume = nameof(ChangeExciseStampVolume);
        public const string ChangeExciseStampVolumeAndProduct = nameof(ChangeExciseStampVolumeAndProduct);

        /// <summary>
        /// Names that act on selected documents: send, check and delete.
        /// </summary>
        public const string SendSelectedDocuments = nameof(SendSelectedDocuments);
        public const string CheckForEgaisSelectedDraughtBeerDocuments = nameof(CheckForEgaisSelectedDraughtBeerDocuments);
        public const string DeleteSelectedDocument = nameof(DeleteSelectedDocument);

        /// <summary>
        /// GetCommonError sits alone in its group.
        /// </summary>
        public const string GetCommonError = nameof(GetCommonError);

        /// <summary>
        /// Common mark sale and Osu document creation and state check; the matching removal and
        /// listing names follow in the next group.
        /// </summary>
        public const string CreateCommonMarkSale = nameof(CreateCommonMarkSale);
        public const string CreateOsuDocuments = nameof(CreateOsuDocuments);
        public const string CheckOsuDocumentsState = nameof(CheckOsuDocumentsState);

        public const string RemoveCommonMarkSale = nameof(RemoveCommonMarkSale);
        public const string GetAllOsuDocuments = nameof(GetAllOsuDocuments);
        public const string GetCommonMarkSales = nameof(GetCommonMarkSales);

        /// <summary>
        /// Menu item product info listing in plain and Json form, plus nomenclature loading.
        /// </summary>
        public const string GetAllMenuItemProductInfos = nameof(GetAllMenuItemProductInfos);
        public const string GetAllMenuItemProductInfosJson = nameof(GetAllMenuItemProductInfosJson);
        public const string LoadNomenclature = nameof(LoadNomenclature);

        /// <summary>
        /// Withdrawal document listing and creation, distinct from
        /// CreateDraughtBeerWithdrawalDocument in the keg group.
        /// </summary>
        public const string GetAllWithdrawalDocuments = nameof(GetAllWithdrawalDocuments);
        public const string CreateWithdrawalDocument = nameof(CreateWithdrawalDocument);

        /// <summary>
        /// Order sale data names cover single and bulk reads, add, update, remove and a
        /// sent-to-server setter.
        /// </summary>
        public const string GetOrderSaleData = nameof(GetOrderSaleData);
        public const string GetAllOrderSaleData = nameof(GetAllOrderSaleData);
        public const string AddOrderSaleData = nameof(AddOrderSaleData);
        public const string UpdateOrderSaleData = nameof(UpdateOrderSaleData);
        public const string RemoveOrderSaleData = nameof(RemoveOrderSaleData);
        public const string SetSentToServerData = nameof(SetSentToServerData);

        /// <summary>
        /// Excise stamp availability has separate Utm and Front names, plus a sent-to-server
        /// update.
        /// </summary>
        public const string UpdateExciseStampsAvailabilityInUtm = nameof(UpdateExciseStampsAvailabilityInUtm);
        public const string UpdateExciseStampsAvailabilityInFront = nameof(UpdateExciseStampsAvailabilityInFront);
        public const string UpdateExciseStampsIsSentToServer = nameof(UpdateExciseStampsIsSentToServer);

        /// <summary>
        /// Packed beer mark sale names, including removal by order id and write-off act creation.
        /// </summary>
        public const string GetAllPackedBeerMarkSales = nameof(GetAllPackedBeerMarkSales);
        public const string GetPackedBeerMarkSalesSendToEgais = nameof(GetPackedBeerMarkSalesSendToEgais);
        public const string CreatePackedBeerMarkSales = nameof(CreatePackedBeerMarkSales);
        public const string RemovePackedBeerMarksByOrderId = nameof(RemovePackedBeerMarksByOrderId);
        public const string CreatePackedBeerEgaisWriteOffActs = nameof(CreatePackedBeerEgaisWriteOffActs);

        /// <summary>
        /// Unlike every other constant, this value is a literal reading "GetLocalReturnVolume"
        /// without the final s, so identifier and string differ and renaming the constant leaves
        /// the value unchanged.
        /// </summary>
        public const string GetLocalReturnVolumes = "GetLocalReturnVolume";
        /// <summary>
        /// The remaining local return volume names come from nameof and keep the plural s.
        /// </summary>
        public const string AddLocalReturnVolumes = nameof(AddLocalReturnVolumes);
        public const string UpdateLocalReturnVolumes = nameof(UpdateLocalReturnVolumes);
        public const string DeleteLocalReturnVolumes = nameof(DeleteLocalReturnVolumes);

        /// <summary>
        /// Inventarisation draft names: a lock set (get, try acquire, force take over, renew,
        /// release if owned by) followed by product and bottle reads, replace, clear, remove, and a
        /// combined block-and-remove.
        /// </summary>
        public const string GetInventarisationDraftLock = nameof(GetInventarisationDraftLock);
        public const string TryAcquireInventarisationDraftLock = nameof(TryAcquireInventarisationDraftLock);
        public const string ForceTakeOverInventarisationDraftLock = nameof(ForceTakeOverInventarisationDraftLock);
        public const string RenewInventarisationDraftLock = nameof(RenewInventarisationDraftLock);
        public const string ReleaseInventarisationDraftLockIfOwnedBy = nameof(ReleaseInventarisationDraftLockIfOwnedBy);
        public const string GetInventarisationDraftProducts = nameof(GetInventarisationDraftProducts);
        public const string GetInventarisationDraftBottles = nameof(GetInventarisationDraftBottles);
        public const string ReplaceInventarisationDraft = nameof(ReplaceInventarisationDraft);
        public const string ClearInventarisationDraft = nameof(ClearInventarisationDraft);
        public const string RemoveInventarisationDraftProduct = nameof(RemoveInventarisationDraftProduct);
        public const string BlockInventarisedVolumesAndRemoveDraftProduct = nameof(BlockInventarisedVolumesAndRemoveDraftProduct);
    }
}
