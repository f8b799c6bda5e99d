/*
 * Exposes the plugin's data and exchange services as named external operations and forwards each
 * call to a lazily resolved service. The constructor registers each operation under the
 * "AlcoholMarkingPlugin" name with PluginContext.Operations and keeps every returned handle in one
 * CompositeDisposable, which Dispose releases. A typical handler unpacks the request, calls a
 * method of this class, maps returned entities to DTOs through the static ToDto overloads, and
 * passes the work to ExternalOperationResultHelpers.TryExecute to produce an OperationResultDto.
 * Most methods run their service call inside ExecuteOperation, which logs a failure and rethrows
 * it as a plain Exception; the OSU, local return volume, packed beer and write-off act methods
 * skip that wrapper. Overloads that take DTOs or request objects turn null inputs into empty
 * collections before calling the matching entity-based overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    /// <summary>
    /// Implements IDisposable only so that the external operation registrations made in the
    /// constructor can be released as a group.
    /// </summary>
    public class ExternalPluginOperations : IDisposable
    {
        /// <summary>
        /// Holds the handle returned by every RegisterExternalOperation call; disposing it disposes
        /// each contained handle, and repeated disposal of a CompositeDisposable has no further
        /// effect.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable subscriptions;

        /// <summary>
        /// Each Lazy field asks ContainerService for its service on the first read of Value, not at
        /// construction, so building this object resolves nothing. The default Lazy mode runs the
        /// factory once across threads and caches a thrown exception, so a failed Resolve keeps
        /// failing on later reads.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// Backs GetConfig and SaveConfig only.
        /// </summary>
        private readonly Lazy<IConfigService> configService =
            new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

        /// <summary>
        /// The most used service: it serves taps, kegs, amounts, Chestny Znak document infos, keg
        /// products, keg and packed beer menu item product infos, and the clear-all operation.
        /// </summary>
        private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations =
            new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());

        /// <summary>
        /// Serves opened strong alcohol bottles: excise stamp volumes, blocking, availability flags
        /// and the strong alcohol and cocktail liquor menu product lists.
        /// </summary>
        private readonly Lazy<IOpenForBottlingDbOperations> openForBottlingDbOperations =
            new Lazy<IOpenForBottlingDbOperations>(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());

        /// <summary>
        /// Serves common mark sales, OSU documents and withdrawal documents.
        /// </summary>
        private readonly Lazy<ICommonMarkDbOperations> commonMarkDbOperations =
            new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());

        /// <summary>
        /// Used for OSU document creation and state checks, sending and deleting selected
        /// documents, and reading the common error text per document type.
        /// </summary>
        private readonly Lazy<IChestnyZnakExchangeManager> chestnyZnakExchangeManager =
            new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());

        /// <summary>
        /// Read only by GetAllMenuItemProductInfos.
        /// </summary>
        private readonly Lazy<ICommonDbOperations> commonDbOperations =
            new Lazy<ICommonDbOperations>(() => ContainerService.Instance.Resolve<ICommonDbOperations>());

        /// <summary>
        /// Read only by LoadNomenclature, whose int result is passed back unchanged.
        /// </summary>
        private readonly Lazy<INomenclatureSynchronizationManager> nomenclatureSynchronizationManager =
            new Lazy<INomenclatureSynchronizationManager>(() => ContainerService.Instance.Resolve<INomenclatureSynchronizationManager>());

        /// <summary>
        /// Serves the per-order sale data records: read, add, update, remove and the sent-to-server
        /// mark.
        /// </summary>
        private readonly Lazy<IOrderSaleDataDbOperations> orderSaleDataDbOperations =
            new Lazy<IOrderSaleDataDbOperations>(() => ContainerService.Instance.Resolve<IOrderSaleDataDbOperations>());

        /// <summary>
        /// Its methods are called without ExecuteOperation, so failures from this service reach the
        /// caller with their original type and are not logged by this class.
        /// </summary>
        private readonly Lazy<ILocalReturnVolumeDbOperations> localReturnVolumeDbOperations =
            new Lazy<ILocalReturnVolumeDbOperations>(() => ContainerService.Instance.Resolve<ILocalReturnVolumeDbOperations>());

        /// <summary>
        /// Serves both the draught beer check and the packed beer write-off act creation; neither
        /// call is wrapped in ExecuteOperation.
        /// </summary>
        private readonly Lazy<ICreationBeerEgaisWriteOffActsManager> creationBeerEgaisWriteOffActsManager =
            new Lazy<ICreationBeerEgaisWriteOffActsManager>(() => ContainerService.Instance.Resolve<ICreationBeerEgaisWriteOffActsManager>());

        /// <summary>
        /// Serves packed beer mark sales; these calls are likewise made directly, outside
        /// ExecuteOperation.
        /// </summary>
        private readonly Lazy<IPackedBeerMarkSaleDbOperations> packedBeerMarkSaleDbOperations =
            new Lazy<IPackedBeerMarkSaleDbOperations>(() => ContainerService.Instance.Resolve<IPackedBeerMarkSaleDbOperations>());

        /// <summary>
        /// Registers all external operations in one pass; the handlers capture this instance, so
        /// they call into it until the registrations are disposed.
        /// </summary>
        public ExternalPluginOperations()
        {
            // Collected in a local first and stored in the field only after every registration has
            // been added.
            var disposables = new System.Reactive.Disposables.CompositeDisposable();

            #region Управление кегами

            // A statement lambda with braces discards the byte[] that AddTap returns, so
            // TryExecute gets a void action and the operation answers with the non-generic
            // OperationResultDto.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<string, OperationResultDto>(
                "AlcoholMarkingPlugin", "AddTap",
                x => ExternalOperationResultHelpers.TryExecute(() => { AddTap(x.Item1); }), requestTypesForJournal: null));

            // The request is the tap id itself; no wrapper object is involved.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto>(
                "AlcoholMarkingPlugin", "RemoveTap",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemoveTap(x.Item1); }), requestTypesForJournal: null));

            // The handler reads x.Item1 directly, so a null request object throws inside the
            // TryExecute lambda.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<EditTapNameRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "EditTapName",
                x => ExternalOperationResultHelpers.TryExecute(() => { EditTapName(x.Item1.TapId, x.Item1.NewName); }), requestTypesForJournal: null));

            // An expression lambda here, so the Guid returned by AddKegOnTap becomes the payload
            // of OperationResultDto<Guid>.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<AddKegOnTapRequest, OperationResultDto<Guid>>(
                "AlcoholMarkingPlugin", "AddKegOnTap",
                x => ExternalOperationResultHelpers.TryExecute(() => AddKegOnTap(x.Item1.TapId, x.Item1.ProductId, x.Item1.MarkCode, x.Item1.DateTime, x.Item1.Expiration, x.Item1.Volume)), requestTypesForJournal: null));

            // The request's BaseDocumentId is passed as the baseDocument argument; the new
            // document's Guid is returned to the caller.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<RecreateDraughtBeerDocumentRequest, OperationResultDto<Guid>>(
                "AlcoholMarkingPlugin", "RecreateDraughtBeerDocument",
                x => ExternalOperationResultHelpers.TryExecute(() => RecreateDraughtBeerDocument(x.Item1.ProductId, x.Item1.MarkCode, x.Item1.ConnectionDateTime, x.Item1.ExpirationDateTime, x.Item1.BaseDocumentId, x.Item1.Volume)), requestTypesForJournal: null));

            // Only the draught beer document id links the withdrawal to an existing document; the
            // commodity mark and creation time come from the request.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<CreateDraughtBeerWithdrawalDocumentRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "CreateDraughtBeerWithdrawalDocument",
                x => ExternalOperationResultHelpers.TryExecute(() => { CreateDraughtBeerWithdrawalDocument(x.Item1.CommodityMark, x.Item1.CreationDateTime, x.Item1.DraughtBeerDocumentId); }), requestTypesForJournal: null));

            // The Guid passed is the tap id: RemoveKegFromTap takes the tap, not the keg.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto>(
                "AlcoholMarkingPlugin", "RemoveKegFromTap",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemoveKegFromTap(x.Item1); }), requestTypesForJournal: null));

            // The byte[] request is never read. Select(ToDto) binds to the ToDto overload for
            // ITapKegEntityItem, and ToList enumerates inside the TryExecute lambda, so mapping
            // errors happen there as well.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<TapKegDto>>>(
                "AlcoholMarkingPlugin", "GetAllKegTaps",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllKegTaps().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // ToDto reads x.Id first, so a null tap from GetTapById raises NullReferenceException
            // inside the TryExecute lambda rather than returning a null DTO.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto<TapKegDto>>(
                "AlcoholMarkingPlugin", "GetTapById",
                x => ExternalOperationResultHelpers.TryExecute(() => { return ToDto(GetTapById(x.Item1)); }), requestTypesForJournal: null));

            #endregion

            #region Управление объемами

            // The decimal request is the amount value to store; nothing here checks its sign or
            // range.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<decimal, OperationResultDto>(
                "AlcoholMarkingPlugin", "AddAmount",
                x => ExternalOperationResultHelpers.TryExecute(() => { AddAmount(x.Item1); }), requestTypesForJournal: null));

            // Takes the id of a stored amount, as listed by GetAllAmounts.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto>(
                "AlcoholMarkingPlugin", "RemoveAmount",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemoveAmount(x.Item1); }), requestTypesForJournal: null));

            // The byte[] request is ignored; each amount entity is mapped to an AmountDto with
            // only Id and Value.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<AmountDto>>>(
                "AlcoholMarkingPlugin", "GetAllAmounts",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllAmounts().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            #endregion

            #region Управление документами

            // The byte[] request is ignored; every document info is mapped field by field to
            // ChestnyZnakDocumentInfoDto.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakDocumentInfoDto>>>(
                "AlcoholMarkingPlugin", "GetAllDocuments",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllDocuments().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            disposables.Add(PluginContext.Operations.RegisterExternalOperation<GetDocumentsByCommodityMarkRequest, OperationResultDto<GetDocumentsByCommodityMarkResponse>>(
                "AlcoholMarkingPlugin", "GetDocumentsByCommodityMark",
                x => ExternalOperationResultHelpers.TryExecute(() =>
                {
                    // A null request or a null mark list both become an empty array, so the lookup
                    // always receives a non-null collection.
                    var commodityMarks = x.Item1?.CommodityMarks ?? Array.Empty<string>();
                    // Mapping runs before the response is built, so the response always carries a
                    // list, possibly empty.
                    var documents = GetDocumentsByCommodityMark(commodityMarks).Select(ToDto).ToList();
                    return new GetDocumentsByCommodityMarkResponse { Documents = documents };
                }),
                requestTypesForJournal: null));

            #endregion

            #region Управление Продуктами

            // The byte[] request is ignored; the DTO carries only the product id.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<KegAlcoholProductDto>>>(
                "AlcoholMarkingPlugin", "GetAllKegAlcoholProducts",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllKegAlcoholProducts().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // x.Item1 is an UpdateKegAlcoholProductsRequest, so overload resolution picks the
            // request overload, which replaces null lists with empty arrays.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<UpdateKegAlcoholProductsRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateKegAlcoholProducts",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateKegAlcoholProducts(x.Item1); }), requestTypesForJournal: null));

            #endregion

            #region Управление продуктами из меню

            // The byte[] request is ignored; the list comes from the keg service, not from the
            // open-for-bottling service.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
                "AlcoholMarkingPlugin", "GetKegMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetKegMenuItemProductInfos().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // Also read from the keg service; only the service method called differs from the keg
            // list above.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
                "AlcoholMarkingPlugin", "GetPackedBeerAlcoholMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetPackedBeerAlcoholMenuItemProductInfos().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The List<MenuItemProductInfoDto> argument binds to the DTO overload, which skips
            // null elements and rebuilds entities before saving.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<List<MenuItemProductInfoDto>, OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateMenuItemProductInfos(x.Item1); }), requestTypesForJournal: null));

            // The array binds to the DTO overload, which turns it into (Id, IsUse) pairs; a null
            // array becomes an empty update.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<MenuItemProductInfoIsUseUpdateDto[], OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateMenuItemProductInfosIsUse",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateMenuItemProductInfosIsUse(x.Item1); }), requestTypesForJournal: null));

            // Expiration is an int here, while AddKegOnTap accepts a nullable int.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<ChangeMenuItemProductInfoExpirationRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "ChangeMenuItemProductInfoExpiration",
                x => ExternalOperationResultHelpers.TryExecute(() => { ChangeMenuItemProductInfoExpiration(x.Item1.ProductId, x.Item1.Expiration); }), requestTypesForJournal: null));

            // The byte[] request is ignored; the clear call takes no arguments.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto>(
                "AlcoholMarkingPlugin", "ClearTapsVolumesAndProducts",
                x => ExternalOperationResultHelpers.TryExecute(() => { ClearTapsVolumesAndProducts(); }), requestTypesForJournal: null));

            #endregion

            #region Управление конфигурацией

            // The Config object is returned as is, without a DTO mapping step.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<Config>>(
                "AlcoholMarkingPlugin", "GetConfig",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetConfig(); }), requestTypesForJournal: null));

            // The Config from the request is passed to the config service without any checks in
            // this class.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Config, OperationResultDto>(
                "AlcoholMarkingPlugin", "SaveConfig",
                x => ExternalOperationResultHelpers.TryExecute(() => { SaveConfig(x.Item1); }), requestTypesForJournal: null));

            #endregion

            #region Управление вскрытием продукта

            // The byte[] request is ignored; entities come from GetAllOpenForBottlingProducts and
            // are mapped to OpenForBottlingDto.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<OpenForBottlingDto>>>(
                "AlcoholMarkingPlugin", "GetAllOpenForBottlingEntities",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllOpenForBottlingEntities().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // All three request values are nullable at the method and passed through unchanged,
            // but the request object itself must be non-null.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<GetExciseStampOpenedDateRequest, OperationResultDto<DateTime?>>(
                "AlcoholMarkingPlugin", "GetExciseStampOpenedDate",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetExciseStampOpenedDate(x.Item1.ProductId, x.Item1.ExciseStamp, x.Item1.IsCocktailsVolume); }), requestTypesForJournal: null));

            disposables.Add(PluginContext.Operations.RegisterExternalOperation<BlockStrongAlcoholVolumesRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "BlockStrongAlcoholClosedOrderVolumes",
                x => ExternalOperationResultHelpers.TryExecute(() => {
                    // A null request is replaced by a freshly constructed one, so
                    // LastOperationDate then takes that type's default value.
                    var request = x.Item1 ?? new BlockStrongAlcoholVolumesRequest();
                    // Null entries are dropped before projecting to (ExciseStamp, Volume) pairs;
                    // for example [{A, 0.5}, null, {B, 0.05}] becomes [(A, 0.5), (B, 0.05)], and a
                    // null list becomes an empty one.
                    var vols = request.ExciseStampVolumes == null
                        ? new List<(string, decimal)>()
                        : request.ExciseStampVolumes.Where(v => v != null).Select(v => (v.ExciseStamp, v.Volume)).ToList();
                    // The pairs are the volumes sold in closed orders, passed along with the
                    // request's last operation date.
                    BlockStrongAlcoholClosedOrderVolumes(vols, request.LastOperationDate); }), requestTypesForJournal: null));

            disposables.Add(PluginContext.Operations.RegisterExternalOperation<BlockStrongAlcoholVolumesRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "BlockStrongAlcoholCocktailVolumes",
                x => ExternalOperationResultHelpers.TryExecute(() => {
                    // Same null handling as the closed order handler; only the target method
                    // differs, recording cocktail volumes instead.
                    var request2 = x.Item1 ?? new BlockStrongAlcoholVolumesRequest();
                    var vols2 = request2.ExciseStampVolumes == null
                        ? new List<(string, decimal)>()
                        : request2.ExciseStampVolumes.Where(v => v != null).Select(v => (v.ExciseStamp, v.Volume)).ToList();
                    BlockStrongAlcoholCocktailVolumes(vols2, request2.LastOperationDate); }), requestTypesForJournal: null));

            // The bool answer from the open-for-bottling service becomes the payload of
            // OperationResultDto<bool>.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<IsEnoughVolumeRequest, OperationResultDto<bool>>(
                "AlcoholMarkingPlugin", "IsEnoughVolume",
                x => ExternalOperationResultHelpers.TryExecute(() => { return IsEnoughVolume(x.Item1.ProductId, x.Item1.ExciseStamp, x.Item1.Volume, x.Item1.IsCocktailsVolume); }), requestTypesForJournal: null));

            // Binds to the request overload, which copies the excise stamps into a List before
            // calling the field-based overload.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<AddOpenForBottlingRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "AddOpenForBottling",
                x => ExternalOperationResultHelpers.TryExecute(() => { AddOpenForBottling(x.Item1); }), requestTypesForJournal: null));

            // The byte[] request is ignored; products come from the open-for-bottling service.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
                "AlcoholMarkingPlugin", "GetStrongAlcoholMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetStrongAlcoholMenuItemProductInfos().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // Changes the volume stored for one excise stamp; no product is given.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<ChangeExciseStampVolumeRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "ChangeExciseStampVolume",
                x => ExternalOperationResultHelpers.TryExecute(() => { ChangeExciseStampVolume(x.Item1.ExciseStamp, x.Item1.Volume); }), requestTypesForJournal: null));

            // Same as the volume change but also sets the product id and name for that stamp.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<ChangeExciseStampVolumeAndProductRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "ChangeExciseStampVolumeAndProduct",
                x => ExternalOperationResultHelpers.TryExecute(() => { ChangeExciseStampVolumeAndProduct(x.Item1.ProductId, x.Item1.ProductName, x.Item1.ExciseStamp, x.Item1.Volume); }), requestTypesForJournal: null));
            #endregion

            #region Работа с документами

            // The Guid array is passed straight to the params parameter of SendSelectedDocuments.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "SendSelectedDocuments",
                x => ExternalOperationResultHelpers.TryExecute(() => { SendSelectedDocuments(x.Item1); }), requestTypesForJournal: null));

            // Deletes one document per call; there is no batch form.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto>(
                "AlcoholMarkingPlugin", "DeleteSelectedDocument",
                x => ExternalOperationResultHelpers.TryExecute(() => { DeleteSelectedDocument(x.Item1); }), requestTypesForJournal: null));

            #endregion

            // The DocumentType value selects which stored error text is returned.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<DocumentType, OperationResultDto<string>>(
                "AlcoholMarkingPlugin", "GetCommonError",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetCommonError(x.Item1); }), requestTypesForJournal: null));

            #region Работа с меню продуктов для сотрудников

            // The byte[] request is ignored; products come from the open-for-bottling service.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
                "AlcoholMarkingPlugin", "GetCocktailLiquorMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetCocktailLiquorMenuItemProductInfos().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            #endregion

            #region Работа с ОСУ

            // Eight request fields map position by position onto CreateCommonMarkSale; Amount is
            // decimal here, while packed beer sales use an int amount.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<CreateCommonMarkSaleRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "CreateCommonMarkSale",
                x => ExternalOperationResultHelpers.TryExecute(() => { CreateCommonMarkSale(x.Item1.Gtin, x.Item1.ProductId, x.Item1.Amount, x.Item1.SaleDateTime, x.Item1.OrderId, x.Item1.ChequNumber, x.Item1.CafeSessionNumber, x.Item1.ProductGroup); }), requestTypesForJournal: null));

            // Not wrapped in TryExecute at registration because CreateOsuDocuments already returns
            // an OperationResultDto from its own TryExecute call.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto>(
                "AlcoholMarkingPlugin", "CreateOsuDocuments",
                x => CreateOsuDocuments(), requestTypesForJournal: null));

            // The DTO list argument binds to the CheckOsuDocumentsState overload for
            // List<ChestnyZnakOsuDocumentDto>.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<List<ChestnyZnakOsuDocumentDto>, OperationResultDto>(
                "AlcoholMarkingPlugin", "CheckOsuDocumentsState",
                x =>
                {
                    // Returned directly since that overload produces the OperationResultDto
                    // itself.
                    return CheckOsuDocumentsState(x.Item1);
                }, requestTypesForJournal: null));

            // The byte[] request is ignored; each OSU document entity becomes a
            // ChestnyZnakOsuDocumentDto.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakOsuDocumentDto>>>(
                "AlcoholMarkingPlugin", "GetAllOsuDocuments",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllOsuDocuments().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The byte[] request is ignored; sales are mapped with their document id included.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<CommonMarkSaleDto>>>(
                "AlcoholMarkingPlugin", "GetCommonMarkSales",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetCommonMarkSales().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The byte[] request is ignored; withdrawal documents keep their commodity marks and
            // tap connection document id in the DTO.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakWithdrawalDocumentDto>>>(
                "AlcoholMarkingPlugin", "GetAllWithdrawalDocuments",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllWithdrawalDocuments().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // Identifies the sale by GTIN, product, amount, order and cafe session; the sale date
            // and cheque number are not part of the removal request.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<RemoveCommonMarkSaleRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "RemoveCommonMarkSale",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemoveCommonMarkSale(x.Item1.Gtin, x.Item1.ProductId, x.Item1.Amount, x.Item1.OrderId, x.Item1.CafeSessionNumber); }), requestTypesForJournal: null));

            #endregion

            #region НСИ

            // The byte[] request is ignored; this list comes from the common db service and covers
            // every menu item product info.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
                "AlcoholMarkingPlugin", "GetAllMenuItemProductInfos",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllMenuItemProductInfos().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The byte[] request is ignored; the int from LoadNomenclature becomes the payload.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<int>>(
                "AlcoholMarkingPlugin", "LoadNomenclature",
                x => ExternalOperationResultHelpers.TryExecute(() => { return LoadNomenclature(); }), requestTypesForJournal: null));
            #endregion

            #region Списание ОСУ

            // All mark codes travel as one string; the enum values are passed through unchanged.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<CreateWithdrawalDocumentRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "CreateWithdrawalDocument",
                x => ExternalOperationResultHelpers.TryExecute(() => { CreateWithdrawalDocument(x.Item1.CreationDateTime, x.Item1.WithdrawalReason, x.Item1.ProductGroup, x.Item1.MarkCodes); }), requestTypesForJournal: null));

            #endregion

            #region Распределение продаж по заказам

            // The request is the order id; only that order's sale records are returned.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto<List<OrderSaleDataDto>>>(
                "AlcoholMarkingPlugin", "GetOrderSaleData",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetOrderSaleData(x.Item1).Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The byte[] request is ignored; every stored record is mapped to OrderSaleDataDto.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<OrderSaleDataDto>>>(
                "AlcoholMarkingPlugin", "GetAllOrderSaleData",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllOrderSaleData().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // Binds to the DTO list overload, which builds entities and skips null elements.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<List<OrderSaleDataDto>, OperationResultDto>(
                "AlcoholMarkingPlugin", "AddOrderSaleData",
                x => ExternalOperationResultHelpers.TryExecute(() => { AddOrderSaleData(x.Item1); }), requestTypesForJournal: null));
            // Binds to the Guid[] overload, which substitutes an empty array for null.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "RemoveOrderSaleData",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemoveOrderSaleData(x.Item1); }), requestTypesForJournal: null));
            // Also bound to the Guid[] overload with the same null handling.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "SetSentToServerData",
                x => ExternalOperationResultHelpers.TryExecute(() => { SetSentToServerData(x.Item1); }), requestTypesForJournal: null));
            // Binds to the update DTO array overload, which projects to (Id, ClosedVolume,
            // CocktailsVolume) tuples.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<OrderSaleDataUpdateDto[], OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateOrderSaleData",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateOrderSaleData(x.Item1); }), requestTypesForJournal: null));
            // Shares its request type with the front handler below; the same IsActive flag is
            // written to the UTM availability state instead.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<UpdateExciseStampsAvailabilityRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateExciseStampsAvailabilityInUtm",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateExciseStampsAvailabilityInUtm(x.Item1); }), requestTypesForJournal: null));
            // Same request as the UTM handler but writes the front availability flag.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<UpdateExciseStampsAvailabilityRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateExciseStampsAvailabilityInFront",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateExciseStampsAvailabilityInFront(x.Item1); }), requestTypesForJournal: null));
            // A null request or null stamps become an empty list and a false flag.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<UpdateExciseStampsIsSentToServerRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateExciseStampsIsSentToServer",
                x => ExternalOperationResultHelpers.TryExecute(() => { UpdateExciseStampsIsSentToServer(x.Item1); }), requestTypesForJournal: null));

            #endregion

            #region Создание и отказ актов списания разливного пива в ЕГАИС
            // The Guid array is passed on as the params argument; this path does not go through
            // ExecuteOperation.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "CheckForEgaisSelectedDraughtBeerDocuments",
                x => ExternalOperationResultHelpers.TryExecute(() => { CheckForEgaisSelectedDraughtBeerDocuments(x.Item1); }), requestTypesForJournal: null));
            #endregion

            #region Подарочная упаковка
            // The byte[] request is ignored; the list comes straight from the packed beer service.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<PackedBeerMarkSaleDto>>>(
                "AlcoholMarkingPlugin", "GetAllPackedBeerMarkSales",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetAllPackedBeerMarkSales().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // The byte[] request is ignored; the service chooses which sales are returned.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<PackedBeerMarkSaleDto>>>(
                "AlcoholMarkingPlugin", "GetPackedBeerMarkSalesSendToEgais",
                x => ExternalOperationResultHelpers.TryExecute(() => { return GetPackedBeerMarkSalesSendToEgais().Select(ToDto).ToList(); }), requestTypesForJournal: null));

            // Amount is an int here, unlike the decimal amount of common mark sales.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<CreatePackedBeerMarkSalesRequest, OperationResultDto>(
                "AlcoholMarkingPlugin", "CreatePackedBeerMarkSales",
                x => ExternalOperationResultHelpers.TryExecute(() => { CreatePackedBeerMarkSales(x.Item1.ProductId, x.Item1.SaleDateTime, x.Item1.OrderId, x.Item1.CafeSessionNumber, x.Item1.Amount); }), requestTypesForJournal: null));

            // Removes by order id only, so all packed beer marks for that order are affected in
            // one call.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid, OperationResultDto>(
                "AlcoholMarkingPlugin", "RemovePackedBeerMarksByOrderId",
                x => ExternalOperationResultHelpers.TryExecute(() => { RemovePackedBeerMarksByOrderId(x.Item1); }), requestTypesForJournal: null));
            // The ids go to the write-off act manager as a params array.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "CreatePackedBeerEgaisWriteOffActs",
                x => ExternalOperationResultHelpers.TryExecute(() => { CreatePackedBeerEgaisWriteOffActs(x.Item1); }), requestTypesForJournal: null));
            #endregion
            #region Управление возвратом объемов
            // The service returns an IReadOnlyCollection; ToList fixes the mapped DTOs before they
            // leave the TryExecute lambda.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<byte[], OperationResultDto<List<LocalReturnVolumeDto>>>(
               "AlcoholMarkingPlugin", "GetLocalReturnVolume",
               x => ExternalOperationResultHelpers.TryExecute(() => GetLocalReturnVolume().Select(ToDto).ToList()), requestTypesForJournal: null));

            // Binds to the DTO list overload, which skips nulls and keeps a non-empty DTO id.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<List<LocalReturnVolumeDto>, OperationResultDto>(
                "AlcoholMarkingPlugin", "AddLocalReturnVolumes",
                x => ExternalOperationResultHelpers.TryExecute(() => { AddLocalReturnVolumes(x.Item1); }), requestTypesForJournal: null));

            disposables.Add(PluginContext.Operations.RegisterExternalOperation<LocalReturnVolumeUpdateDto[], OperationResultDto>(
                "AlcoholMarkingPlugin", "UpdateLocalReturnVolumes",
                x => ExternalOperationResultHelpers.TryExecute(() =>
                {
                    // A null array becomes empty; each element is projected to a (ProductId,
                    // Volume) pair, so each element must be non-null.
                    var updates = (x.Item1 ?? Array.Empty<LocalReturnVolumeUpdateDto>())
                        .Select(u => (u.ProductId, u.Volume))
                        .ToArray();
                    // The ToArray result fills the params tuple array of UpdateLocalReturnVolumes.
                    UpdateLocalReturnVolumes(updates);
                }), requestTypesForJournal: null));

            // The ids go straight to the params parameter of DeleteLocalReturnVolumes.
            disposables.Add(PluginContext.Operations.RegisterExternalOperation<Guid[], OperationResultDto>(
                "AlcoholMarkingPlugin", "DeleteLocalReturnVolumes",
                x => ExternalOperationResultHelpers.TryExecute(() => { DeleteLocalReturnVolumes(x.Item1); }), requestTypesForJournal: null));

            #endregion

            // Assigned only after every RegisterExternalOperation call has succeeded.
            subscriptions = disposables;
        }

        #region Управление кегами

        /// <summary>
        /// The keg and tap methods below all follow one shape: run the service call inside
        /// ExecuteOperation and return an empty byte array when the call has no result.
        /// </summary>
        internal byte[] AddTap(string name)
        {
            // Array.Empty<byte>() returns one shared empty array, so these returns do not
            // allocate.
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.AddTap(name);
                return Array.Empty<byte>();
            });
        }

        internal byte[] RemoveTap(Guid tapId)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.RemoveTap(tapId);
                return Array.Empty<byte>();
            });
        }

        internal byte[] EditTapName(Guid tapId, string name)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.EditTapName(tapId, name);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// The Guid comes from the keg service and is passed back unchanged; expiration and volume
        /// may be null.
        /// </summary>
        internal Guid AddKegOnTap(Guid tapId, Guid productId, string markCode,  DateTime dateTime, int? expiration, decimal? volume)
        {
            return ExecuteOperation(() =>
                kegTapAndAmountDbOperations.Value.AddKegOnTap(tapId, productId, markCode, dateTime, expiration, volume)
            );
        }
        /// <summary>
        /// Returns the Guid of the recreated document; expirationDateTime and volume may be null.
        /// </summary>
        internal Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
        {
            return ExecuteOperation(() =>
                kegTapAndAmountDbOperations.Value.RecreateDraughtBeerDocument(productId, markCode, connectionDateTime, expirationDateTime, baseDocument, volume)
            );
        }

        /// <summary>
        /// Delegates to the keg service with the draught beer document id the withdrawal refers to.
        /// </summary>
        internal byte[] CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(commodityMark, creationDateTime, draughtBeerDocumentId);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// The argument is a tap id; the keg on that tap is what the service removes.
        /// </summary>
        internal byte[] RemoveKegFromTap(Guid tapId)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.RemoveKegFromTap(tapId);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Returns the service list as is; DTO mapping happens in the registration handler.
        /// </summary>
        internal IList<ITapKegEntityItem> GetAllKegTaps()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetAllKegTaps());
        }

        /// <summary>
        /// May return whatever the service returns, null included; the handler does not guard
        /// against null.
        /// </summary>
        internal ITapKegEntityItem GetTapById(Guid id)
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetTapById(id));
        }

        #endregion

        #region Управление объемами

        /// <summary>
        /// Stores the given decimal as a new amount entry.
        /// </summary>
        internal byte[] AddAmount(decimal value)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.AddAmount(value);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Removes the amount entry with this id.
        /// </summary>
        internal byte[] RemoveAmount(Guid amountId)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.RemoveAmount(amountId);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Returns the amount entities; mapping to AmountDto happens in the handler.
        /// </summary>
        internal IList<IAmountEntityItem> GetAllAmounts()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetAllAmounts());
        }
        #endregion

        #region Работа с документами

        /// <summary>
        /// Reads document infos from the keg service, not from the exchange manager.
        /// </summary>
        internal IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetAllDocuments());
        }
        /// <summary>
        /// The constructor's handler always passes a non-null collection, replacing a missing list
        /// with an empty array.
        /// </summary>
        internal IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetDocumentsByCommodityMark(commodityMarks));
        }
        #endregion

        #region Управление конфигурацией

        /// <summary>
        /// The config service result is returned as is.
        /// </summary>
        internal Config GetConfig()
        {
            return ExecuteOperation(() => configService.Value.GetConfig());
        }

        /// <summary>
        /// Wraps the save so that a failure is logged once before being rethrown.
        /// </summary>
        internal byte[] SaveConfig(Config config)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                configService.Value.SaveConfig(config);
                return Array.Empty<byte>();
            });
        }

        #endregion

        #region Управление Продуктами

        /// <summary>
        /// Returns keg product entities; the handler maps them to product ids only.
        /// </summary>
        internal IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts());
        }

        /// <summary>
        /// Both collections go to the service in one call, so additions and deletions are applied
        /// together.
        /// </summary>
        internal byte[] UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.UpdateKegAlcoholProducts(addedProducts, deletedProducts);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Bound from the constructor's handler; turns the request into two non-null collections.
        /// </summary>
        internal byte[] UpdateKegAlcoholProducts(UpdateKegAlcoholProductsRequest request)
        {
            // A null request gives two empty arrays, for example request = null results in
            // UpdateKegAlcoholProducts([], []).
            var added = request?.AddedProducts ?? Array.Empty<Guid>();
            var deleted = request?.DeletedProducts ?? Array.Empty<Guid>();
            return UpdateKegAlcoholProducts(added, deleted);
        }

        #endregion

        #region Управление продуктами из меню

        /// <summary>
        /// Reads from the open-for-bottling service, unlike the keg and packed beer lists.
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
        {
            return ExecuteOperation(() => openForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos());
        }

        /// <summary>
        /// Also read from the open-for-bottling service.
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
        {
            return ExecuteOperation(() => openForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos());
        }


        /// <summary>
        /// Calls GetAllOpenForBottlingProducts on the service.
        /// </summary>
        internal IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingEntities()
        {
            return ExecuteOperation(() => openForBottlingDbOperations.Value.GetAllOpenForBottlingProducts());
        }

        /// <summary>
        /// The list is already free of nulls when it arrives from the constructor's handler; the
        /// date may be null.
        /// </summary>
        internal byte[] BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoClosedOrder, DateTime? lastOperationDate)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.BlockStrongAlcoholClosedOrderVolumes(volumesIntoClosedOrder, lastOperationDate);
                return Array.Empty<byte>();
            });
        }
        /// <summary>
        /// Same shape as the closed order method but records cocktail volumes.
        /// </summary>
        internal byte[] BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(volumesIntoCocktails, lastOperationDate);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Opens a bottle: product identity, all its excise stamps, EAN, opening date and volume go
        /// to the service in one call.
        /// </summary>
        internal byte[] AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.AddOpenForBottling(productId, productName, exciseStamps, ean, openingDate, volume);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Every argument is nullable and passed through unchanged, so any filtering on null
        /// belongs to the service.
        /// </summary>
        internal DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            return ExecuteOperation(() => openForBottlingDbOperations.Value.GetExciseStampOpenedDate(productId, exciseStamp, isCocktailsVolume));
        }

        /// <summary>
        /// The service decides whether the requested volume is available for the stamp;
        /// isCocktailsVolume selects which volume is checked.
        /// </summary>
        internal bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            return ExecuteOperation(() => openForBottlingDbOperations.Value.IsEnoughVolume(productId, exciseStamp, volume, isCocktailsVolume));
        }

        /// <summary>
        /// Sets the stored volume for one excise stamp.
        /// </summary>
        internal byte[] ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.ChangeExciseStampVolume(exciseStamp, volume);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Sets the volume and also reassigns the stamp to the given product id and name.
        /// </summary>
        internal byte[] ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.ChangeExciseStampVolumeAndProduct(productId, name, exciseStamp, volume);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Sets the UTM availability flag for every listed stamp to the same value.
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInUtm(exciseStamps, isActiveInUtm);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Sets the front availability flag for every listed stamp to the same value.
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(exciseStamps, isActiveInFront);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Sets the sent-to-server flag for every listed stamp to the same value.
        /// </summary>
        internal byte[] UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            return ExecuteOperation(() =>
            {
                openForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, isSentToServer);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Reads from the keg service.
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos());
        }

        /// <summary>
        /// Reads from the keg service.
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
        {
            return ExecuteOperation(() => kegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos());
        }

        /// <summary>
        /// Takes entities; the DTO overload further down converts the request list into these.
        /// </summary>
        internal byte[] UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfos(newProducts);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Each tuple sets the IsUse flag of one product info by id.
        /// </summary>
        internal byte[] UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid Id, bool IsUse)> productsUpdates)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfosIsUse(productsUpdates);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Sets the expiration value of one menu item product info.
        /// </summary>
        internal byte[] ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
        {
            return ExecuteOperation<byte[]>(() =>
            {
                kegTapAndAmountDbOperations.Value.ChangeMenuItemProductInfoExpiration(productId, expiration);
                return Array.Empty<byte>();
            });
        }
        #endregion

        #region Работа с ОСУ

        /// <summary>
        /// Passes every argument through to the common mark service in the same order.
        /// </summary>
        internal byte[] CreateCommonMarkSale(string gtin, Guid productId, decimal amount, DateTime saleDateTime, Guid orderId, string chequNumber, string cafeSessionNumber, string productGroup)
        {
            return ExecuteOperation(() =>
            {
                commonMarkDbOperations.Value.CreateCommonMarkSale(gtin, productId, amount, saleDateTime, orderId, chequNumber, cafeSessionNumber, productGroup);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Uses TryExecute rather than ExecuteOperation, so this class writes no log entry for it
        /// and the caller gets the OperationResultDto directly.
        /// </summary>
        internal OperationResultDto CreateOsuDocuments()
        {
            return ExternalOperationResultHelpers.TryExecute(() =>
            {
                chestnyZnakExchangeManager.Value.CreateOsuDocuments();
            });
        }

        /// <summary>
        /// The default null lets callers check without a document list; the null is passed through
        /// to the exchange manager.
        /// </summary>
        internal OperationResultDto CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            return ExternalOperationResultHelpers.TryExecute(() =>
            {
                chestnyZnakExchangeManager.Value.CheckOsuDocumentsState(documents);
            });
        }

        /// <summary>
        /// Bound from the constructor's handler; converts the DTO list to entity interfaces.
        /// </summary>
        internal OperationResultDto CheckOsuDocumentsState(List<ChestnyZnakOsuDocumentDto> documents)
        {
            // A null list stays null so the other overload receives null; otherwise each DTO is
            // cast to IChestnyZnakOsuDocumentEntityItem and the cast throws for an element that
            // does not implement it.
            var docs = documents == null ? null : documents.Cast<IChestnyZnakOsuDocumentEntityItem>().ToList();
            return CheckOsuDocumentsState(docs);
        }

        /// <summary>
        /// Removes the sale matching all five values given.
        /// </summary>
        internal byte[] RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
        {
            return ExecuteOperation(() =>
            {
                commonMarkDbOperations.Value.RemoveCommonMarkSale(gtin, productId, amount, orderId, cafeSessionNumber);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Returns the service's List directly.
        /// </summary>
        internal List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
        {
            return ExecuteOperation(() => commonMarkDbOperations.Value.GetAllOsuDocuments());
        }

        /// <summary>
        /// Returns the service's List directly.
        /// </summary>
        internal List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
        {
            return ExecuteOperation(() => commonMarkDbOperations.Value.GetCommonMarkSales());
        }

        /// <summary>
        /// Returns the service's List directly.
        /// </summary>
        internal List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
        {
            return ExecuteOperation(() => commonMarkDbOperations.Value.GetAllWithdrawalDocuments());
        }

        /// <summary>
        /// The enums come from the Data.Interfaces.Enums namespace, named in full here.
        /// </summary>
        internal byte[] CreateWithdrawalDocument(DateTime creationDateTime, Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.WithdrawalReason withdrawalReason, Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup productGroup, string markCodes)
        {
            return ExecuteOperation(() =>
            {
                commonMarkDbOperations.Value.CreateWithdrawalDocument(creationDateTime, withdrawalReason, productGroup, markCodes);
                return Array.Empty<byte>();
            });
        }
        /// <summary>
        /// Public, unlike most members; clears taps, volumes and products through the keg service
        /// in one call.
        /// </summary>
        public byte[] ClearTapsVolumesAndProducts()
        {
            return ExecuteOperation(() =>
            {
                kegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
                return Array.Empty<byte>();
            });
        }
        #endregion

        #region НСИ

        /// <summary>
        /// Reads every menu item product info from the common db service.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
        {
            return ExecuteOperation(() => commonDbOperations.Value.GetAllMenuItemProductInfos());
        }

        /// <summary>
        /// Returns the int that LoadNomenclature reports.
        /// </summary>
        public int LoadNomenclature()
        {
            return ExecuteOperation(() => nomenclatureSynchronizationManager.Value.LoadNomenclature());
        }
        #endregion

        #region Работа с документами УТМ

        /// <summary>
        /// The params array lets callers pass one id or many.
        /// </summary>
        public byte[] SendSelectedDocuments(params Guid[] ids)
        {
            return ExecuteOperation(() =>
            {
                chestnyZnakExchangeManager.Value.SendSelectedDocuments(ids);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Deletes one document by id through the exchange manager.
        /// </summary>
        public byte[] DeleteSelectedDocument(Guid documentId)
        {
            return ExecuteOperation(() =>
            {
                chestnyZnakExchangeManager.Value.DeleteSelectedDocument(documentId);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Returns the text the exchange manager holds for the given document type.
        /// </summary>
        public string GetCommonError(DocumentType documentType)
        {
            return ExecuteOperation(() => chestnyZnakExchangeManager.Value.GetCommonError(documentType));
        }
        #endregion

        #region Распределение продаж по заказам (чеку)

        /// <summary>
        /// Returns only records for the given order.
        /// </summary>
        internal IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            return ExecuteOperation(() => orderSaleDataDbOperations.Value.GetOrderSaleData(orderId));
        }

        /// <summary>
        /// Returns every stored record.
        /// </summary>
        internal IList<IOrderSaleDataEntityItem> GetAllOrderSaleData()
        {
            return ExecuteOperation(() => orderSaleDataDbOperations.Value.GetAllOrderSaleData());
        }

        /// <summary>
        /// Takes ready entities; the DTO overload below builds them.
        /// </summary>
        internal byte[] AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
        {
            return ExecuteOperation(() =>
            {
                orderSaleDataDbOperations.Value.AddOrderSaleData(orderSaleDataEntityItems);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Each tuple updates one record's closed and cocktail volumes by id.
        /// </summary>
        internal byte[] UpdateOrderSaleData(IReadOnlyCollection<(Guid Id, int ClosedVolume, int CocktailsVolume)> orderSaleDataEntityItems)
        {
            return ExecuteOperation(() =>
            {
                orderSaleDataDbOperations.Value.UpdateOrderSaleData(orderSaleDataEntityItems);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// The id collection goes to the service unchanged.
        /// </summary>
        internal byte[] RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
        {
            return ExecuteOperation(() =>
            {
                orderSaleDataDbOperations.Value.RemoveOrderSaleData(orderSaleDataIds);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Marks the listed records as sent to the server.
        /// </summary>
        internal byte[] SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
        {
            return ExecuteOperation(() =>
            {
                orderSaleDataDbOperations.Value.SetSentToServerData(entityIds);
                return Array.Empty<byte>();
            });
        }

        /// <summary>
        /// Bound from the constructor's handler: null list becomes empty, null elements are
        /// dropped, and each DTO is rebuilt as an OrderSaleDataEntityItem.
        /// </summary>
        internal byte[] AddOrderSaleData(List<OrderSaleDataDto> orderSaleDataEntityItems)
        {
            var items = (orderSaleDataEntityItems ?? new List<OrderSaleDataDto>())
                .Where(x => x != null)
                .Select(dto =>
                {
                    var entity = new OrderSaleDataEntityItem(dto.ProductId, dto.MenuItemId, dto.OrderId, dto.ExciseStamp, dto.ChequeDate, dto.ClosedVolume, dto.CocktailsVolume, dto.IsSentToServer, dto.CashRegisterId);
                    // An empty DTO id keeps whatever Id the entity constructor gives; a non-empty
                    // id overwrites it, for example a DTO with Guid.Empty stays with the
                    // constructor's id.
                    if (dto.Id != Guid.Empty)
                    {
                        entity.Id = dto.Id;
                    }
                    // The cast makes the list element type IOrderSaleDataEntityItem so the entity
                    // overload is chosen.
                    return (IOrderSaleDataEntityItem)entity;
                })
                .ToList();

            // items is a List<IOrderSaleDataEntityItem>, which binds to the IReadOnlyCollection
            // overload rather than back to this one.
            return AddOrderSaleData(items);
        }

        /// <summary>
        /// A null array becomes empty; elements are read directly, so each element must be
        /// non-null.
        /// </summary>
        internal byte[] UpdateOrderSaleData(OrderSaleDataUpdateDto[] orderSaleDataEntityItems)
        {
            var updates = (orderSaleDataEntityItems ?? Array.Empty<OrderSaleDataUpdateDto>())
                .Select(x => (x.Id, x.ClosedVolume, x.CocktailsVolume))
                .ToList();
            // The tuple list binds to the IReadOnlyCollection tuple overload.
            return UpdateOrderSaleData(updates);
        }

        /// <summary>
        /// Bound from the constructor's handler for the id array.
        /// </summary>
        internal byte[] RemoveOrderSaleData(Guid[] orderSaleDataIds)
        {
            // The cast to IReadOnlyCollection<Guid> selects the other overload; without it a
            // Guid[] argument would bind to this method again and recurse.
            return RemoveOrderSaleData((IReadOnlyCollection<Guid>)(orderSaleDataIds ?? Array.Empty<Guid>()));
        }

        /// <summary>
        /// Bound from the constructor's handler for the id array.
        /// </summary>
        internal byte[] SetSentToServerData(Guid[] entityIds)
        {
            // The cast selects the IReadOnlyCollection overload for the same reason as
            // RemoveOrderSaleData.
            return SetSentToServerData((IReadOnlyCollection<Guid>)(entityIds ?? Array.Empty<Guid>()));
        }

        #endregion
        #region Управление возвратом объемов
        /// <summary>
        /// Called without ExecuteOperation, so a failure propagates with its original type.
        /// </summary>
        internal IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolume()
        {
            return localReturnVolumeDbOperations.Value.GetLocalReturnVolumes();
        }
        /// <summary>
        /// Also unwrapped; returns the shared empty array after the service call.
        /// </summary>
        internal byte[] AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
        {
            localReturnVolumeDbOperations.Value.AddLocalReturnVolumes(entityItems);
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Bound from the constructor's handler; null list becomes empty and null elements are
        /// skipped.
        /// </summary>
        internal byte[] AddLocalReturnVolumes(List<LocalReturnVolumeDto> entityItems)
        {
            var items = (entityItems ?? new List<LocalReturnVolumeDto>())
                .Where(x => x != null)
                .Select(dto =>
                {
                    var entity = new LocalReturnVolumeEntityItem(dto.ProductId, dto.CocktailsVolume);
                    // A non-empty DTO id overwrites the id the entity constructor sets; an empty
                    // one leaves it.
                    if (dto.Id != Guid.Empty) entity.Id = dto.Id;
                    return (ILocalReturnVolumeEntityItem)entity;
                })
                .ToList();

            // items is a List of the entity interface, so the entity overload is chosen.
            return AddLocalReturnVolumes(items);
        }

        /// <summary>
        /// Bound from the constructor's handler; rebuilds each non-null DTO as a
        /// MenuItemProductInfoEntityItem.
        /// </summary>
        internal byte[] UpdateMenuItemProductInfos(List<MenuItemProductInfoDto> newProducts)
        {
            var items = (newProducts ?? new List<MenuItemProductInfoDto>())
                .Where(x => x != null)
                .Select(dto =>
                {
                    var entity = new MenuItemProductInfoEntityItem(dto.RawProductId, dto.RawProductArt, dto.RawProductName, dto.MenuItemId, dto.SizeId, dto.Volume, dto.Comment, dto.AlcoholProductType, dto.Expiration, dto.IsUse);
                    // Same id rule as the other DTO overloads: only a non-empty DTO id replaces
                    // the constructed one.
                    if (dto.Id != Guid.Empty) entity.Id = dto.Id;
                    return (IMenuItemProductInfoEntityItem)entity;
                })
                .ToList();

            // items is a List of the entity interface, so the IReadOnlyCollection overload runs.
            return UpdateMenuItemProductInfos(items);
        }

        /// <summary>
        /// A null array becomes empty; each element is read directly into an (Id, IsUse) pair.
        /// </summary>
        internal byte[] UpdateMenuItemProductInfosIsUse(MenuItemProductInfoIsUseUpdateDto[] productsUpdates)
        {
            var updates = (productsUpdates ?? Array.Empty<MenuItemProductInfoIsUseUpdateDto>())
                .Select(x => (x.Id, x.IsUse))
                .ToList();
            // The tuple list binds to the IReadOnlyCollection tuple overload.
            return UpdateMenuItemProductInfosIsUse(updates);
        }

        /// <summary>
        /// Bound from the constructor's handler for the request object.
        /// </summary>
        internal byte[] AddOpenForBottling(AddOpenForBottlingRequest request)
        {
            // A null stamp list becomes an empty list, copied so it can be passed as List<string>.
            var stamps = (request?.ExciseStamps ?? Array.Empty<string>()).ToList();
            return AddOpenForBottling(request.ProductId, request.ProductName, stamps, request.Ean, request.OpeningDate, request.Volume);
        }

        /// <summary>
        /// Bound from the constructor's handler; a null request or null stamps give an empty list
        /// and IsActive false.
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInUtm(UpdateExciseStampsAvailabilityRequest request)
        {
            // For example request = null calls the UTM update with no stamps and false.
            return UpdateExciseStampsAvailabilityInUtm(request?.ExciseStamps ?? Array.Empty<string>(), request?.IsActive ?? false);
        }

        /// <summary>
        /// Same null handling as the UTM overload, writing the front flag instead.
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInFront(UpdateExciseStampsAvailabilityRequest request)
        {
            return UpdateExciseStampsAvailabilityInFront(request?.ExciseStamps ?? Array.Empty<string>(), request?.IsActive ?? false);
        }

        /// <summary>
        /// A null request or null stamps give an empty list and IsSentToServer false.
        /// </summary>
        internal byte[] UpdateExciseStampsIsSentToServer(UpdateExciseStampsIsSentToServerRequest request)
        {
            return UpdateExciseStampsIsSentToServer(request?.ExciseStamps ?? Array.Empty<string>(), request?.IsSentToServer ?? false);
        }

        #endregion

        #region DTO mapping

        /// <summary>
        /// Each ToDto overload copies fields one to one from the entity interface into a new DTO;
        /// the element type of each Select call decides which overload is used.
        /// </summary>
        private static TapKegDto ToDto(ITapKegEntityItem x) => new TapKegDto
        {
            Id = x.Id,
            Name = x.Name,
            ProductId = x.ProductId,
            CommodityMark = x.CommodityMark,
            DateTime = x.DateTime,
            Expiration = x.Expiration,
            Volume = x.Volume,
        };

        /// <summary>
        /// Copies only the id and the amount value.
        /// </summary>
        private static AmountDto ToDto(IAmountEntityItem x) => new AmountDto
        {
            Id = x.Id,
            Value = x.Value
        };

        /// <summary>
        /// Carries both the Chestny Znak state and the EGAIS send state of the document.
        /// </summary>
        private static ChestnyZnakDocumentInfoDto ToDto(IChestnyZnakDocumentInfoEntityItem x) => new ChestnyZnakDocumentInfoDto
        {
            Id = x.Id,
            ProductId = x.ProductId,
            CommodityMark = x.CommodityMark,
            ConnectDateTime = x.ConnectDateTime,
            ExpirationDateTime = x.ExpirationDateTime,
            RequestDateTime = x.RequestDateTime,
            ChestnyZnakDocumentId = x.ChestnyZnakDocumentId,
            ChestnyZnakState = x.ChestnyZnakState,
            ChestnyZnakErrorDescription = x.ChestnyZnakErrorDescription,
            BaseDocumentId = x.BaseDocumentId,
            EgaisSendState = x.EgaisSendState,
            Volume = x.Volume
        };

        /// <summary>
        /// Copies only the product id.
        /// </summary>
        private static KegAlcoholProductDto ToDto(IKegAlcoholProductEntityItem x) => new KegAlcoholProductDto
        {
            ProductId = x.ProductId
        };

        /// <summary>
        /// Maps the same fields the DTO overload of UpdateMenuItemProductInfos reads back, so a DTO
        /// can round-trip through both.
        /// </summary>
        private static MenuItemProductInfoDto ToDto(IMenuItemProductInfoEntityItem x) => new MenuItemProductInfoDto
        {
            Id = x.Id,
            RawProductId = x.RawProductId,
            RawProductArt = x.RawProductArt,
            RawProductName = x.RawProductName,
            MenuItemId = x.MenuItemId,
            SizeId = x.SizeId,
            Volume = x.Volume,
            Comment = x.Comment,
            IsUse = x.IsUse,
            AlcoholProductType = x.AlcoholProductType,
            Expiration = x.Expiration
        };

        /// <summary>
        /// Copies the separate total, cocktail and closed order volumes and both availability
        /// flags.
        /// </summary>
        private static OpenForBottlingDto ToDto(IOpenForBottlingEntityItem x) => new OpenForBottlingDto
        {
            Id = x.Id,
            ProductId = x.ProductId,
            Name = x.Name,
            ExciseStamp = x.ExciseStamp,
            Ean = x.Ean,
            OpeningDate = x.OpeningDate,
            Volume = x.Volume,
            CocktailsVolume = x.CocktailsVolume,
            VolumeInClosedOrder = x.VolumeInClosedOrder,
            IsActiveInUtm = x.IsActiveInUtm,
            IsActiveInFront = x.IsActiveInFront,
            LastOperationDate = x.LastOperationDate
        };

        /// <summary>
        /// Copies the OSU document's state and error text.
        /// </summary>
        private static ChestnyZnakOsuDocumentDto ToDto(IChestnyZnakOsuDocumentEntityItem x) => new ChestnyZnakOsuDocumentDto
        {
            Id = x.Id,
            CreationDateTime = x.CreationDateTime,
            RequestDateTime = x.RequestDateTime,
            ProductGroup = x.ProductGroup,
            DocumentId = x.DocumentId,
            State = x.State,
            ErrorDescription = x.ErrorDescription
        };

        /// <summary>
        /// Includes DocumentId, which the create request does not carry.
        /// </summary>
        private static CommonMarkSaleDto ToDto(ICommonMarkSaleEntityItem x) => new CommonMarkSaleDto
        {
            Id = x.Id,
            Gtin = x.Gtin,
            ProductId = x.ProductId,
            Amount = x.Amount,
            SaleDateTime = x.SaleDateTime,
            OrderId = x.OrderId,
            ChequeNumber = x.ChequeNumber,
            CafeSessionNumber = x.CafeSessionNumber,
            ProductGroup = x.ProductGroup,
            DocumentId = x.DocumentId
        };

        /// <summary>
        /// Includes the commodity marks and the connection-to-tap document id.
        /// </summary>
        private static ChestnyZnakWithdrawalDocumentDto ToDto(IChestnyZnakWithdrawalDocumentEntityItem x) => new ChestnyZnakWithdrawalDocumentDto
        {
            Id = x.Id,
            CreationDateTime = x.CreationDateTime,
            RequestDateTime = x.RequestDateTime,
            WithdrawalReason = x.WithdrawalReason,
            ProductGroup = x.ProductGroup,
            DocumentId = x.DocumentId,
            State = x.State,
            ErrorDescription = x.ErrorDescription,
            CommodityMarks = x.CommodityMarks, 
            ConnectToTapDocumentId = x.ConnectToTapDocumentId
        };

        /// <summary>
        /// Copies the same fields the DTO overload of AddOrderSaleData uses, plus the id.
        /// </summary>
        private static OrderSaleDataDto ToDto(IOrderSaleDataEntityItem x) => new OrderSaleDataDto
        {
            Id = x.Id,
            OrderId = x.OrderId,
            ProductId = x.ProductId,
            MenuItemId = x.MenuItemId,
            ExciseStamp = x.ExciseStamp,
            ChequeDate = x.ChequeDate,
            ClosedVolume = x.ClosedVolume,
            CocktailsVolume = x.CocktailsVolume,
            IsSentToServer = x.IsSentToServer,
            CashRegisterId = x.CashRegisterId
        };

        /// <summary>
        /// Copies only the id, product id and cocktail volume.
        /// </summary>
        private static LocalReturnVolumeDto ToDto(ILocalReturnVolumeEntityItem x) => new LocalReturnVolumeDto
        {
            Id = x.Id,
            CocktailsVolume = x.CocktailsVolume,
            ProductId = x.ProductId
        };

        /// <summary>
        /// Includes the EGAIS send state of the sale.
        /// </summary>
        private static PackedBeerMarkSaleDto ToDto(IPackedBeerMarkSaleEntityItem x) => new PackedBeerMarkSaleDto
        {
             Id = x.Id,
             ProductId = x.ProductId,
             SaleDateTime = x.SaleDateTime,
             OrderId = x.OrderId,
             CafeSessionNumber = x.CafeSessionNumber,
             EgaisSendState = x.EgaisSendState
        };
        #endregion

        /// <summary>
        /// The params tuple array is passed to the service unchanged; this method does not use
        /// ExecuteOperation.
        /// </summary>
        internal byte[] UpdateLocalReturnVolumes(params (Guid productId, int volume)[] entityItems)
        {
            localReturnVolumeDbOperations.Value.UpdateLocalReturnVolumes(entityItems);
            return Array.Empty<byte>();
        }

        /// <summary>
        /// The params id array goes straight to the service without ExecuteOperation.
        /// </summary>
        internal byte[] DeleteLocalReturnVolumes(params Guid[] entityIds)
        {
            localReturnVolumeDbOperations.Value.DeleteLocalReturnVolumes(entityIds);
            return Array.Empty<byte>();
        }
        #region ExecuteOperation overloads

        /// <summary>
        /// Wraps a service call so that any failure is logged once here before it leaves this
        /// class.
        /// </summary>
        private T ExecuteOperation<T>(Func<T> func)
        {
            try
            {
                // Returns the lambda's result unchanged on success.
                return func();
            }
            catch (Exception e)
            {
                // Logs the text produced by the ExceptionMessages extension for the caught
                // exception.
                log.Value.ErrorFormat("External plugin operation failed: {0}", e.ExceptionMessages());
                // Callers receive a plain Exception carrying only the caught message; the original
                // exception is neither the inner exception nor rethrown, so its type and stack
                // trace are not passed on.
                throw new Exception(e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Calls the write-off act manager directly, outside ExecuteOperation, and returns the
        /// shared empty array.
        /// </summary>
        public byte[] CheckForEgaisSelectedDraughtBeerDocuments(params Guid[] ids)
        {
            creationBeerEgaisWriteOffActsManager.Value.CheckForEgaisSelectedDraughtBeerDocuments(ids);
            return Array.Empty<byte>();
        }

        #region Подарочная упаковка

        /// <summary>
        /// Also a direct call to the write-off act manager.
        /// </summary>
        public byte[] CreatePackedBeerEgaisWriteOffActs(params Guid[] ids)
        {
            creationBeerEgaisWriteOffActsManager.Value.CreatePackedBeerEgaisWriteOffActs(ids);
            return Array.Empty<byte>();
        }
        /// <summary>
        /// Returns the service's List directly, outside ExecuteOperation.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
        {
            return packedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();
        }

        /// <summary>
        /// Returns the service's List directly; the service decides which sales count as sent to
        /// EGAIS.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
        {
            return packedBeerMarkSaleDbOperations.Value.GetPackedBeerMarkSalesSendToEgais();
        }

        /// <summary>
        /// The int amount is passed on unchanged with the order and session values.
        /// </summary>
        public byte[] CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount)
        {
            packedBeerMarkSaleDbOperations.Value.CreatePackedBeerMarkSales(productId, saleDateTime, orderId, cafeSessionNumber, amount);
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Removes by order id only; the call is direct, outside ExecuteOperation.
        /// </summary>
        public byte[] RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            packedBeerMarkSaleDbOperations.Value.RemovePackedBeerMarksByOrderId(orderId);
            return Array.Empty<byte>();
        }
        #endregion

        /// <summary>
        /// Releases every external operation registration made by the constructor.
        /// </summary>
        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}
