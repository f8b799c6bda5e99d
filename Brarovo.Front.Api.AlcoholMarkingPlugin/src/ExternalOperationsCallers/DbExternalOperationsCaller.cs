/*
 * Implements the plugin's data and exchange interfaces by forwarding each supported call, as a
 * named operation, through ExternalOperationsCallerHelper rather than reading or writing storage
 * here. Each such method packs its arguments into a request DTO, or a bare Guid, string, decimal,
 * enum or empty byte array. It then calls CallOk with an operation name, normally the method's own
 * name via nameof, and wraps that call in Execute together with the logger from deps and the same
 * name. List results come back as DTO lists that are cast to the entity interfaces and copied into
 * new lists. Incoming collections are converted with the private ToDto overloads, and most null
 * collections are replaced by empty ones first. The remaining members throw
 * InvalidOperationException without sending anything, and the only state the instance holds is
 * deps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    /// <summary>
    /// One instance can be handed out as any of the listed interfaces. Because nameof is used for
    /// most operation names, renaming a method here also changes the string passed to CallOk and to
    /// Execute, so a rename changes which operation is asked for.
    /// </summary>
    public class DbExternalOperationsCaller : IKegTapAndAmountDbOperations,
        IOpenForBottlingDbOperations, 
        ICommonMarkDbOperations,
        IChestnyZnakExchangeManager,
        ICommonDbOperations,
        IOrderSaleDataDbOperations,
        ILocalReturnVolumeDbOperations,
        IPackedBeerMarkSaleDbOperations,
        ICreationBeerEgaisWriteOffActsManager,
        IInventarisationDraftDbOperations
    {
        private readonly IDbExternalOperationsCallerDependencies deps;

        public DbExternalOperationsCaller(IDbExternalOperationsCallerDependencies deps)
        {
            // Null deps fails here with ArgumentNullException, so no other member has to check it;
            // deps.Log.Value is read afresh on every call when the arguments to Execute are
            // evaluated, before the request lambda runs.
            this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
        }

        #region InventarisationDraft.

        /// <summary>
        /// There is no input, so an empty byte array fills the request slot of CallOk, and the
        /// InventarisationDraftLockDto it returns is handed back as the interface without copying.
        /// The trailing false is an extra Execute argument that only this method and
        /// RenewInventarisationDraftLock pass in this class; what it changes is decided inside
        /// Execute.
        /// </summary>
        public IInventarisationDraftLockEntityItem GetInventarisationDraftLock()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk<byte[], InventarisationDraftLockDto>(
                nameof(GetInventarisationDraftLock), Array.Empty<byte>()), deps.Log.Value, nameof(GetInventarisationDraftLock), false);

        /// <summary>
        /// Terminal id and user name travel together in one request, and the acquire status is
        /// returned as the callee reports it; this method does not inspect the status, so any retry
        /// or forced takeover is the caller's decision.
        /// </summary>
        public InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLock(Guid terminalId, string userName)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper
                    .CallOk<TryAcquireInventarisationDraftLockRequest, InventarisationDraftLockAcquireStatus>(
                        nameof(TryAcquireInventarisationDraftLock), new TryAcquireInventarisationDraftLockRequest { TerminalId = terminalId, UserName = userName }), deps.Log.Value, nameof(TryAcquireInventarisationDraftLock));

        /// <summary>
        /// Like TryAcquireInventarisationDraftLock but also sends ExpectedOwnerTerminalId, the
        /// terminal the caller believes holds the lock now. No comparison with the real owner is
        /// made in this method; it only forwards the three values and returns the status.
        /// </summary>
        public InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLock(Guid terminalId, string userName, Guid expectedOwnerTerminalId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk<ForceTakeOverInventarisationDraftLockRequest, InventarisationDraftLockAcquireStatus>(
                    nameof(ForceTakeOverInventarisationDraftLock),
                    new ForceTakeOverInventarisationDraftLockRequest
                    {
                        TerminalId = terminalId, UserName = userName, ExpectedOwnerTerminalId = expectedOwnerTerminalId
                    }), deps.Log.Value, nameof(ForceTakeOverInventarisationDraftLock));

        /// <summary>
        /// Sends the terminal id with a flag telling whether the user was active, and returns the
        /// boolean answer. It shares the trailing false Execute argument with
        /// GetInventarisationDraftLock.
        /// </summary>
        public bool RenewInventarisationDraftLock(Guid terminalId, bool hasUserActivity)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk<RenewInventarisationDraftLockRequest, bool>(
                nameof(RenewInventarisationDraftLock), 
                new RenewInventarisationDraftLockRequest { TerminalId = terminalId, HasUserActivity = hasUserActivity }), deps.Log.Value, nameof(RenewInventarisationDraftLock),
                false);

        /// <summary>
        /// Sends the bare terminal Guid instead of a request object; the ownership condition in the
        /// name is not checked in this method, which only forwards the id and returns nothing.
        /// </summary>
        public void ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk(nameof(ReleaseInventarisationDraftLockIfOwnedBy),
                                                                    terminalId), deps.Log.Value, nameof(ReleaseInventarisationDraftLockIfOwnedBy));

        /// <summary>
        /// Reads all draft products as InventarisationDraftProductDto, casts each to the interface
        /// and copies them into a new List, which satisfies IReadOnlyList. Cast needs every DTO to
        /// implement the interface, and a null list from CallOk would make Cast throw inside the
        /// lambda given to Execute.
        /// </summary>
        public IReadOnlyList<IInventarisationDraftProductEntityItem> GetInventarisationDraftProducts()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<InventarisationDraftProductDto>>(
                                                                    nameof(GetInventarisationDraftProducts), Array.Empty<byte>()).Cast<IInventarisationDraftProductEntityItem>().ToList(), deps.Log.Value,
                nameof(GetInventarisationDraftProducts));

        /// <summary>
        /// Same shape as GetInventarisationDraftProducts, but for bottles: the DTO list is cast to
        /// IInventarisationDraftBottleEntityItem and copied into a new List.
        /// </summary>
        public IReadOnlyList<IInventarisationDraftBottleEntityItem> GetInventarisationDraftBottles()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<InventarisationDraftBottleDto>>(
                                                                    nameof(GetInventarisationDraftBottles), Array.Empty<byte>()).Cast<IInventarisationDraftBottleEntityItem>().ToList(), deps.Log.Value,
                nameof(GetInventarisationDraftBottles));

        /// <summary>
        /// Replaces the whole draft for a terminal in one request. Null products or bottles become
        /// empty lists, so the request always carries both collections; for example products = null
        /// with two bottles yields Products with 0 items and Bottles with 2.
        /// </summary>
        public bool ReplaceInventarisationDraft(Guid terminalId, IReadOnlyCollection<IInventarisationDraftProductEntityItem> products, IReadOnlyCollection<IInventarisationDraftBottleEntityItem> bottles)
            => ExternalOperationsCallerHelper.Execute(() =>
            {
                // The request is built inside the Execute lambda, so conversion of each item
                // through ToDto, including any exception from a null element, happens within
                // Execute rather than before it is entered.
                var request = new ReplaceInventarisationDraftRequest
                {
                    TerminalId = terminalId,
                    Products = (products ?? Array.Empty<IInventarisationDraftProductEntityItem>()).Select(ToDto).ToList(),
                    Bottles = (bottles ?? Array.Empty<IInventarisationDraftBottleEntityItem>()).Select(ToDto).ToList()
                };

                // The callee's boolean result is returned unchanged to the caller of
                // ReplaceInventarisationDraft.
                return ExternalOperationsCallerHelper.CallOk<ReplaceInventarisationDraftRequest, bool>(
                    nameof(ReplaceInventarisationDraft), request);
            }, deps.Log.Value, nameof(ReplaceInventarisationDraft));

        /// <summary>
        /// Sends only the terminal Guid as the request, asks CallOk for a bool and passes that
        /// answer back.
        /// </summary>
        public bool ClearInventarisationDraft(Guid terminalId)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<Guid, bool>(
                                                                    nameof(ClearInventarisationDraft), terminalId), deps.Log.Value, nameof(ClearInventarisationDraft));

        /// <summary>
        /// Carries both the terminal id and the product id in one request; the boolean answer is
        /// passed through unchanged.
        /// </summary>
        public bool RemoveInventarisationDraftProduct(Guid terminalId, Guid productId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk<RemoveInventarisationDraftProductRequest, bool>(
                    nameof(RemoveInventarisationDraftProduct),
                    new RemoveInventarisationDraftProductRequest { TerminalId = terminalId, ProductId = productId }), deps.Log.Value, nameof(RemoveInventarisationDraftProduct));

        /// <summary>
        /// Each (excise stamp, volume) tuple becomes an ExciseStampVolumeDto, Item1 as ExciseStamp
        /// and Item2 as Volume; for example two tuples (s1, 0.5) and (s2, 0.25) become a
        /// two-element array in the same order. A null list is sent as an empty array and
        /// lastOperationDate is forwarded as given, null included. The blocking and the draft
        /// product removal named by the method are both requested by this single call.
        /// </summary>
        public void BlockInventarisedVolumesAndRemoveDraftProduct(
            Guid productId,
            IReadOnlyList<(string, decimal)> volumesIntoCocktails,
            DateTime? lastOperationDate)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                      .CallOk<BlockInventarisedVolumesAndRemoveDraftProductRequest>(
                                                          nameof(BlockInventarisedVolumesAndRemoveDraftProduct),
                                                          new BlockInventarisedVolumesAndRemoveDraftProductRequest
                                                          {
                                                              ProductId = productId,
                                                              ExciseStampVolumes = (volumesIntoCocktails ?? Array.Empty<(string, decimal)>()).Select(x => new ExciseStampVolumeDto { ExciseStamp = x.Item1, Volume = x.Item2 }).ToArray(),
                                                              LastOperationDate = lastOperationDate
                                                          }), deps.Log.Value, nameof(BlockInventarisedVolumesAndRemoveDraftProduct));

        /// <summary>
        /// Copies only ProductId, ProductName and BottleCount. ReplaceInventarisationDraft reaches
        /// this overload through Select(ToDto) because its element type is
        /// IInventarisationDraftProductEntityItem.
        /// </summary>
        private static InventarisationDraftProductDto ToDto(IInventarisationDraftProductEntityItem x)
            => new()
            {
                ProductId = x.ProductId,
                ProductName = x.ProductName,
                BottleCount = x.BottleCount
            };

        /// <summary>
        /// Bottle counterpart of the product overload; it keeps both Id and ProductId, so each
        /// bottle in the request still points at its product, plus BottleNumber and Volume.
        /// </summary>
        private static InventarisationDraftBottleDto ToDto(IInventarisationDraftBottleEntityItem x)
            => new()
            {
                Id = x.Id,
                ProductId = x.ProductId,
                BottleNumber = x.BottleNumber,
                Volume = x.Volume
            };

        #endregion InventarisationDraft.

        #region IKegTapAndAmountDbOperations

        /// <summary>
        /// Builds an AddKegOnTapRequest from all six arguments and returns the Guid answered for
        /// the new keg; expiration and volume are nullable and are forwarded as null when the
        /// caller has no value.
        /// </summary>
        public Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<AddKegOnTapRequest, Guid>(
                    nameof(AddKegOnTap), new AddKegOnTapRequest()
                    {
                        TapId = tapId,
                        ProductId = productId,
                        MarkCode = markCode,
                        DateTime = dateTime,
                        Expiration = expiration,
                        Volume = volume
                    }),
                deps.Log.Value,
                nameof(AddKegOnTap));

        /// <summary>
        /// The baseDocument argument is sent under the name BaseDocumentId, and expirationDateTime
        /// and volume may be null; the Guid of the recreated document is returned.
        /// </summary>
        public Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<RecreateDraughtBeerDocumentRequest, Guid>(
                    nameof(RecreateDraughtBeerDocument), new RecreateDraughtBeerDocumentRequest
                    {
                        ProductId = productId,
                        MarkCode = markCode,
                        ConnectionDateTime = connectionDateTime,
                        ExpirationDateTime = expirationDateTime,
                        BaseDocumentId = baseDocument,
                        Volume = volume
                    }),
                deps.Log.Value,
                nameof(RecreateDraughtBeerDocument));

        /// <summary>
        /// Uses the CallOk form that takes no response type, so nothing comes back; the commodity
        /// mark, creation time and draught beer document id are all the request holds.
        /// </summary>
        public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk(
                    nameof(CreateDraughtBeerWithdrawalDocument), new CreateDraughtBeerWithdrawalDocumentRequest
                    {
                        CommodityMark = commodityMark,
                        CreationDateTime = creationDateTime,
                        DraughtBeerDocumentId = draughtBeerDocumentId
                    }),
                deps.Log.Value,
                nameof(CreateDraughtBeerWithdrawalDocument));

        /// <summary>
        /// The tap name is sent as a bare string; no tap id is returned, so a caller that needs it
        /// has to read GetAllKegTaps afterwards.
        /// </summary>
        public void AddTap(string name)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk(nameof(AddTap), name),
                deps.Log.Value,
                nameof(AddTap));

        /// <summary>
        /// Wraps the id and the name in EditTapNameRequest, where the name parameter becomes
        /// NewName.
        /// </summary>
        public void EditTapName(Guid tapId, string name)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk(nameof(EditTapName), new EditTapNameRequest()
                {
                    TapId = tapId,
                    NewName = name
                }),
                deps.Log.Value,
                nameof(EditTapName));

        /// <summary>
        /// Cast and ToList produce a new IList of the interface, so a caller can change the
        /// returned list without altering the list CallOk returned.
        /// </summary>
        public IList<ITapKegEntityItem> GetAllKegTaps()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<TapKegDto>>(
                        nameof(GetAllKegTaps), Array.Empty<byte>())
                    .Cast<ITapKegEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetAllKegTaps));

        /// <summary>
        /// The id alone is the request; the TapKegDto from CallOk is returned as ITapKegEntityItem
        /// without being copied.
        /// </summary>
        public ITapKegEntityItem GetTapById(Guid id)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk<Guid, TapKegDto>(
                    nameof(GetTapById), id),
                deps.Log.Value,
                nameof(GetTapById));

        /// <summary>
        /// Sends only the tap id, the same kind of payload as RemoveTap; only the operation name
        /// tells the two requests apart.
        /// </summary>
        public void RemoveKegFromTap(Guid tapId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(RemoveKegFromTap), tapId),
                deps.Log.Value,
                nameof(RemoveKegFromTap));

        /// <summary>
        /// Sends the tap id under the RemoveTap operation name and returns nothing.
        /// </summary>
        public void RemoveTap(Guid tapId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(RemoveTap), tapId),
                deps.Log.Value,
                nameof(RemoveTap));

        /// <summary>
        /// Sends the decimal value alone and returns nothing, so the id of the new amount is known
        /// only after reading GetAllAmounts.
        /// </summary>
        public void AddAmount(decimal value)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(AddAmount), value),
                deps.Log.Value,
                nameof(AddAmount));

        /// <summary>
        /// Amounts are removed by their Guid, not by their value.
        /// </summary>
        public void RemoveAmount(Guid amountId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(RemoveAmount), amountId),
                deps.Log.Value,
                nameof(RemoveAmount));

        /// <summary>
        /// Same cast-and-copy pattern as GetAllKegTaps, here for AmountDto items.
        /// </summary>
        public IList<IAmountEntityItem> GetAllAmounts()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<AmountDto>>(
                        nameof(GetAllAmounts), Array.Empty<byte>())
                    .Cast<IAmountEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetAllAmounts));

        #endregion IKegTapAndAmountDbOperations
        
        #region IOpenForBottleDbOperations

        /// <summary>
        /// The operation name is the literal GetAllOpenForBottlingEntities rather than nameof, so
        /// it differs from the method name and stays the same if the method is renamed; the same
        /// literal is handed to Execute.
        /// </summary>
        public IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<OpenForBottlingDto>>(
                        "GetAllOpenForBottlingEntities", Array.Empty<byte>())
                    .Cast<IOpenForBottlingEntityItem>()
                    .ToList(),
                deps.Log.Value,
                "GetAllOpenForBottlingEntities");

        /// <summary>
        /// Throws InvalidOperationException at once and sends nothing, so removing open bottles is
        /// not available through this class.
        /// </summary>
        public void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds)
            => throw new InvalidOperationException("Not supported for external call!");

        /// <summary>
        /// Maps volumes exactly like BlockStrongAlcoholCocktailVolumes and uses the same
        /// BlockStrongAlcoholVolumesRequest; only the operation name separates the closed-order
        /// case from the cocktail case. A null list is sent as an empty array.
        /// </summary>
        public void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string, decimal)> volumesIntoClosedOrder, DateTime? lastOperationDate)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk<BlockStrongAlcoholVolumesRequest>(
                        nameof(BlockStrongAlcoholClosedOrderVolumes),
                        new BlockStrongAlcoholVolumesRequest
                        {
                            ExciseStampVolumes = (volumesIntoClosedOrder ?? Array.Empty<(string, decimal)>()).Select(x => new ExciseStampVolumeDto { 
                                ExciseStamp = x.Item1, Volume = x.Item2 }).ToArray(),
                            LastOperationDate = lastOperationDate
                        }), deps.Log.Value, nameof(BlockStrongAlcoholClosedOrderVolumes));

        /// <summary>
        /// Same request shape and null handling as BlockStrongAlcoholClosedOrderVolumes; the
        /// operation name alone marks these volumes as going into cocktails.
        /// </summary>
        public void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string, decimal)> volumesIntoCocktails, DateTime? lastOperationDate)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk<BlockStrongAlcoholVolumesRequest>( 
                    nameof(BlockStrongAlcoholCocktailVolumes),
                    new BlockStrongAlcoholVolumesRequest
                    {
                        ExciseStampVolumes = (volumesIntoCocktails ?? Array.Empty<(string, decimal)>()).Select(x => new ExciseStampVolumeDto { 
                            ExciseStamp = x.Item1, Volume = x.Item2 }).ToArray(),
                        LastOperationDate = lastOperationDate
                    }), deps.Log.Value, nameof(BlockStrongAlcoholCocktailVolumes));

        /// <summary>
        /// All three filters are nullable and are forwarded as given. CallOk is asked for a
        /// DateTime?, so a null date is a valid answer here.
        /// </summary>
        public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk<GetExciseStampOpenedDateRequest, DateTime?>(
                        nameof(GetExciseStampOpenedDate),
                        new GetExciseStampOpenedDateRequest
                        {
                            ProductId = productId,
                            ExciseStamp = exciseStamp,
                            IsCocktailsVolume = isCocktailsVolume
                        }), deps.Log.Value, nameof(GetExciseStampOpenedDate));

        /// <summary>
        /// A null exciseStamps list is sent as an empty array; the list is copied with ToArray, and
        /// the other five values are copied one to one.
        /// </summary>
        public void AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
            => ExternalOperationsCallerHelper.Execute(() => 
                    ExternalOperationsCallerHelper.CallOk<AddOpenForBottlingRequest>(
                        nameof(AddOpenForBottling),
                    new AddOpenForBottlingRequest
                    {
                        ProductId = productId,
                        ProductName = productName,
                        ExciseStamps = (exciseStamps ?? new List<string>()).ToArray(),
                        Ean = ean,
                        OpeningDate = openingDate,
                        Volume = volume
                    }), deps.Log.Value, nameof(AddOpenForBottling));

        #endregion IOpenForBottleDbOperations

        #region IChestnyZnakExchangeManager

        /// <summary>
        /// Reads the strong alcohol product infos with the usual empty byte array request and the
        /// cast-and-copy of MenuItemProductInfoDto items.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        nameof(GetStrongAlcoholMenuItemProductInfos), Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetStrongAlcoholMenuItemProductInfos));

        /// <summary>
        /// Forwards product, stamp, volume and the cocktails flag and returns the callee's boolean;
        /// no volume arithmetic happens in this class.
        /// </summary>
        public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
            => ExternalOperationsCallerHelper.Execute(() =>
                    ExternalOperationsCallerHelper.CallOk<IsEnoughVolumeRequest, bool>(
                        nameof(IsEnoughVolume), new IsEnoughVolumeRequest
                        {
                            ProductId = productId,
                            ExciseStamp = exciseStamp,
                            Volume = volume,
                            IsCocktailsVolume = isCocktailsVolume
                        }),
                deps.Log.Value, nameof(IsEnoughVolume));

        /// <summary>
        /// Sends a stamp with its new volume; ChangeExciseStampVolumeAndProduct below sends the
        /// same pair plus product id and name.
        /// </summary>
        public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(ChangeExciseStampVolume),
                        new ChangeExciseStampVolumeRequest
                        {
                            ExciseStamp = exciseStamp,
                            Volume = volume
                        }), deps.Log.Value, nameof(ChangeExciseStampVolume));

        /// <summary>
        /// Carries product id and name along with the stamp and volume in one request and returns
        /// nothing.
        /// </summary>
        public void ChangeExciseStampVolumeAndProduct(Guid productId, string productName, string exciseStamp, decimal volume)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(ChangeExciseStampVolumeAndProduct),
                        new ChangeExciseStampVolumeAndProductRequest
                        {
                            ProductId = productId,
                            ProductName = productName,
                            ExciseStamp = exciseStamp,
                            Volume = volume
                        }), deps.Log.Value, nameof(ChangeExciseStampVolumeAndProduct));

        /// <summary>
        /// Same pattern as GetStrongAlcoholMenuItemProductInfos under its own operation name.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
            => ExternalOperationsCallerHelper.Execute(() =>
                    ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                            nameof(GetCocktailLiquorMenuItemProductInfos), Array.Empty<byte>())
                        .Cast<IMenuItemProductInfoEntityItem>()
                        .ToList(),
                deps.Log.Value,
               nameof(GetCocktailLiquorMenuItemProductInfos));

        /// <summary>
        /// Shares UpdateExciseStampsAvailabilityRequest with UpdateExciseStampsAvailabilityInFront,
        /// and IsActive carries the flag in both; only the operation name says which availability
        /// is set. A null stamp collection is sent as an empty array.
        /// </summary>
        public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateExciseStampsAvailabilityInUtm),
                        new UpdateExciseStampsAvailabilityRequest
                        {
                            ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                            IsActive = isActiveInUtm
                        }), deps.Log.Value, nameof(UpdateExciseStampsAvailabilityInUtm));

        /// <summary>
        /// Front counterpart of UpdateExciseStampsAvailabilityInUtm with the same request type and
        /// the same null handling.
        /// </summary>
        public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateExciseStampsAvailabilityInFront),
                        new UpdateExciseStampsAvailabilityRequest
                        {
                            ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                            IsActive = isActiveInFront
                        }), deps.Log.Value, nameof(UpdateExciseStampsAvailabilityInFront));

        /// <summary>
        /// A null stamp collection is sent as an empty array, and the one flag applies to every
        /// stamp listed.
        /// </summary>
        public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateExciseStampsIsSentToServer),
                        new UpdateExciseStampsIsSentToServerRequest
                        {
                            ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                            IsSentToServer = isSentToServer
                        }), deps.Log.Value, nameof(UpdateExciseStampsIsSentToServer));

        /// <summary>
        /// Reads all Chestny Znak documents with an empty request and copies them into a new IList
        /// of the interface.
        /// </summary>
        public IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakDocumentInfoDto>>(
                        nameof(GetAllDocuments), Array.Empty<byte>())
                    .Cast<IChestnyZnakDocumentInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetAllDocuments));

        /// <summary>
        /// Unlike the other reads, the answer is a GetDocumentsByCommodityMarkResponse wrapper
        /// whose Documents collection is cast and copied. A null commodityMarks argument is sent as
        /// an empty array.
        /// </summary>
        public IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<GetDocumentsByCommodityMarkRequest, GetDocumentsByCommodityMarkResponse>(
                        nameof(GetDocumentsByCommodityMark), new GetDocumentsByCommodityMarkRequest
                        {
                            CommodityMarks = (commodityMarks ?? Array.Empty<string>()).ToArray()
                        })
                    .Documents.Cast<IChestnyZnakDocumentInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetDocumentsByCommodityMark));

        /// <summary>
        /// Same cast-and-copy read for KegAlcoholProductDto items.
        /// </summary>
        public IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                .CallOk<byte[], List<KegAlcoholProductDto>>(
                    nameof(GetAllKegAlcoholProducts), Array.Empty<byte>())
                .Cast<IKegAlcoholProductEntityItem>()
                .ToList(), deps.Log.Value, nameof(GetAllKegAlcoholProducts));

        /// <summary>
        /// Added and deleted product ids travel in one request, and each null side becomes an empty
        /// array; passing only additions therefore sends DeletedProducts as an empty array.
        /// </summary>
        public void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateKegAlcoholProducts), new UpdateKegAlcoholProductsRequest {
                            AddedProducts = (addedProducts ?? Array.Empty<Guid>()).ToArray(),
                            DeletedProducts = (deletedProducts ?? Array.Empty<Guid>()).ToArray()
                        }), deps.Log.Value, nameof(UpdateKegAlcoholProducts));

        /// <summary>
        /// This and the following document updates and removal throw at once and send no request,
        /// so the state of Chestny Znak documents cannot be changed through this class.
        /// </summary>
        public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateRequestDateTime(Guid documentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
            => throw new InvalidOperationException("Not supported for external call!");

        public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
            => throw new InvalidOperationException("Not supported for external call!");

        /// <summary>
        /// Same read pattern as the other menu item product info lists, under the keg operation
        /// name.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        nameof(GetKegMenuItemProductInfos), Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetKegMenuItemProductInfos));

        /// <summary>
        /// Same read pattern, under the packed beer operation name.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        nameof(GetPackedBeerAlcoholMenuItemProductInfos), Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetPackedBeerAlcoholMenuItemProductInfos));

        /// <summary>
        /// Converts each item with the MenuItemProductInfoDto overload of ToDto and sends the
        /// resulting list; null becomes an empty list.
        /// </summary>
        public void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateMenuItemProductInfos), (newProducts ?? Array.Empty<IMenuItemProductInfoEntityItem>()).Select(ToDto).ToList()),
                deps.Log.Value, nameof(UpdateMenuItemProductInfos));

        /// <summary>
        /// Each (Id, IsUse) pair becomes a MenuItemProductInfoIsUseUpdateDto, so per item only the
        /// id and the flag are sent, unlike UpdateMenuItemProductInfos which sends every field.
        /// </summary>
        public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid Id, bool IsUse)> productsUpdates)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(UpdateMenuItemProductInfosIsUse),
                        (productsUpdates ?? Array.Empty<(Guid Id, bool IsUse)>())
                            .Select(x => new MenuItemProductInfoIsUseUpdateDto
                            {
                                Id = x.Id,
                                IsUse = x.IsUse
                            })
                            .ToArray()),
                deps.Log.Value, nameof(UpdateMenuItemProductInfosIsUse));

        /// <summary>
        /// Sends the product id with an integer expiration and returns nothing.
        /// </summary>
        public void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                    .CallOk(
                        nameof(ChangeMenuItemProductInfoExpiration), new ChangeMenuItemProductInfoExpirationRequest
                        {
                            ProductId = productId,
                            Expiration = expiration
                        }),
                deps.Log.Value, nameof(ChangeMenuItemProductInfoExpiration));

        #endregion
        
        #region ICommonMarkDbOperations

        /// <summary>
        /// Reads common mark sales and returns them as a List of the interface, copied from the DTO
        /// list.
        /// </summary>
        public List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<CommonMarkSaleDto>>(
                        nameof(GetCommonMarkSales), Array.Empty<byte>())
                    .Cast<ICommonMarkSaleEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetCommonMarkSales));

        /// <summary>
        /// Throws without sending; creating an OSU document from a date and product group is not
        /// available here, while CreateOsuDocuments below takes no arguments at all.
        /// </summary>
        public Guid CreateNewOsuDocument(DateTime requesDateTime, string productGroup)
            => throw new InvalidOperationException("Not supported for external call!");

        /// <summary>
        /// All eight values go into CreateCommonMarkSaleRequest unchanged; nothing is returned, so
        /// the caller does not learn an id for the sale.
        /// </summary>
        public void CreateCommonMarkSale(
            string gtin,
            Guid productId,
            decimal amount,
            DateTime saleDateTime,
            Guid orderId,
            string chequNumber,
            string cafeSessionNumber,
            string productGroup)
             => ExternalOperationsCallerHelper.Execute(() =>
                 ExternalOperationsCallerHelper.CallOk<CreateCommonMarkSaleRequest>(
                             nameof(CreateCommonMarkSale),
                     new CreateCommonMarkSaleRequest()
                     {
                         Gtin = gtin,
                         ProductId = productId,
                         Amount = amount,
                         SaleDateTime = saleDateTime,
                         OrderId = orderId,
                         ChequNumber = chequNumber,
                         CafeSessionNumber = cafeSessionNumber,
                         ProductGroup = productGroup
                     }),
                 deps.Log.Value,
                 nameof(CreateCommonMarkSale));

        /// <summary>
        /// This and the sale and OSU document updates and removals down to RemoveOsuDocuments throw
        /// without sending any request.
        /// </summary>
        public void UpdateCommonMarkSalesDocumentId(List<(Guid, Guid)> chequesAndDocumentIds)
            => throw new InvalidOperationException("Not supported for external call!");

        public void RemoveCommonMarkSales(IReadOnlyCollection<Guid> saleIds)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateOsuDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateOsuDocumentStateAndErrorDescriptionDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            string errorDescription)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateStateOsuDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateOsuDocumentRequestDateTime(Guid documentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds)
            => throw new InvalidOperationException("Not supported for external call!");

        /// <summary>
        /// markCodes is a single string and is forwarded as is; this method does no splitting of
        /// several codes.
        /// </summary>
        public void CreateWithdrawalDocument(DateTime creationDateTime, WithdrawalReason withdrawalReason, ProductGroup productGroup, string markCodes)
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<CreateWithdrawalDocumentRequest>(
                    nameof(CreateWithdrawalDocument), new CreateWithdrawalDocumentRequest()
                    {
                        CreationDateTime = creationDateTime,
                        WithdrawalReason = withdrawalReason,
                        ProductGroup = productGroup,
                        MarkCodes = markCodes
                    }),
                deps.Log.Value,
                nameof(CreateWithdrawalDocument));

        /// <summary>
        /// Withdrawal document updates and removal throw without sending, the same as the OSU
        /// document members above.
        /// </summary>
        public void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(
            Guid documentId,
            ChestnyZnakDocumentInfoState newState,
            string errorDescription)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateStateWithdrawalDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
            => throw new InvalidOperationException("Not supported for external call!");

        public void UpdateWithdrawalDocumentRequestDateTime(Guid documentId)
            => throw new InvalidOperationException("Not supported for external call!");

        public void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds)
            => throw new InvalidOperationException("Not supported for external call!");

        /// <summary>
        /// Reads withdrawal documents and returns a new List of the interface built from the DTO
        /// list.
        /// </summary>
        public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakWithdrawalDocumentDto>>(
                        nameof(GetAllWithdrawalDocuments), Array.Empty<byte>())
                    .Cast<IChestnyZnakWithdrawalDocumentEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetAllWithdrawalDocuments));

        #endregion ICommonMarkDbOperations

        #region ICommonDbOperations

        /// <summary>
        /// Sends an empty byte array as the only payload, so nothing but the operation name travels
        /// with this request.
        /// </summary>
        public void CreateOsuDocuments()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                .CallOk(
                    nameof(CreateOsuDocuments), Array.Empty<byte>()), deps.Log.Value, nameof(CreateOsuDocuments));

        /// <summary>
        /// A null documents argument is sent as null instead of an empty list, unlike most methods
        /// here, which keeps no selection distinct from an empty one; given documents are converted
        /// with the OSU overload of ToDto.
        /// </summary>
        public void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            ExternalOperationsCallerHelper.Execute(
                () =>
                    ExternalOperationsCallerHelper.CallOk(
                        nameof(CheckOsuDocumentsState),
                        documents == null
                            ? null
                            : documents.Select(ToDto).ToList()), deps.Log.Value, nameof(CheckOsuDocumentsState));

            // Written only once Execute has returned; the message tells the user that the check
            // runs on the main terminal, whose own log holds the outcome.
            deps.Log.Value.Info("Manual check of Chestny znak OSU documents is started on the main terminal (its result is in the main terminal log).");
        }

        /// <summary>
        /// Sends the five values of RemoveCommonMarkSaleRequest; sale date, cheque number and
        /// product group, which CreateCommonMarkSale sends, are not part of it.
        /// </summary>
        public void RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
             => ExternalOperationsCallerHelper.Execute(() =>
                 ExternalOperationsCallerHelper.CallOk<RemoveCommonMarkSaleRequest>(
                             nameof(RemoveCommonMarkSale),
                         new RemoveCommonMarkSaleRequest()
                         {
                             Gtin = gtin,
                             ProductId = productId,
                             Amount = amount,
                             OrderId = orderId,
                             CafeSessionNumber = cafeSessionNumber
                         }),
                 deps.Log.Value,
                 nameof(RemoveCommonMarkSale));

        /// <summary>
        /// Reads OSU documents and returns a new List of the interface.
        /// </summary>
        public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakOsuDocumentDto>>(
                        nameof(GetAllOsuDocuments), Array.Empty<byte>())
                    .Cast<IChestnyZnakOsuDocumentEntityItem>()
                    .ToList(),
                deps.Log.Value, nameof(GetAllOsuDocuments));

        /// <summary>
        /// Sends no data besides the operation name; which taps, volumes and products are affected
        /// is not chosen in this method.
        /// </summary>
        public void ClearTapsVolumesAndProducts()
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(ClearTapsVolumesAndProducts), Array.Empty<byte>()),
                deps.Log.Value, nameof(ClearTapsVolumesAndProducts));

        /// <summary>
        /// Same read pattern for every menu item product info, with no filter sent.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
            => ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        nameof(GetAllMenuItemProductInfos), Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList(),
                deps.Log.Value,
                nameof(GetAllMenuItemProductInfos));

        /// <summary>
        /// The ids array is forwarded as it is: calling with no arguments sends an empty array,
        /// while an explicit null is sent as null since no null check happens here.
        /// </summary>
        public void SendSelectedDocuments(params Guid[] ids)
        {
            ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(SendSelectedDocuments),
                    ids), deps.Log.Value, nameof(SendSelectedDocuments));

            // Like the message in CheckOsuDocumentsState, this is written after Execute returns
            // and points the user to the main terminal log for the result.
            deps.Log.Value.Info("Manual sending of Chestny znak documents is started on the main terminal (its result is in the main terminal log).");
        }

        /// <summary>
        /// The single document Guid is the whole request.
        /// </summary>
        public void DeleteSelectedDocument(Guid documentId)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk(
                    nameof(DeleteSelectedDocument),
                    documentId), deps.Log.Value, nameof(DeleteSelectedDocument));

        /// <summary>
        /// The DocumentType value is the whole request, and CallOk is asked for a string that this
        /// method returns.
        /// </summary>
        public string GetCommonError(DocumentType documentType)
            => ExternalOperationsCallerHelper.Execute(
                () => ExternalOperationsCallerHelper.CallOk<DocumentType, string>(
                    nameof(GetCommonError),
                    documentType), deps.Log.Value, nameof(GetCommonError));

        #endregion ICommonDbOperations

        #region IOrderSaleDataDbOperations

        /// <summary>
        /// Sends the order id and copies the returned DTO list into a new IList of the interface.
        /// </summary>
        public IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<Guid, List<OrderSaleDataDto>>(
                                                                    nameof(GetOrderSaleData),
                                                                    orderId).Cast<IOrderSaleDataEntityItem>().ToList(),
                deps.Log.Value, nameof(GetOrderSaleData));

        /// <summary>
        /// Same as GetOrderSaleData but with an empty request and under its own operation name.
        /// </summary>
        public IList<IOrderSaleDataEntityItem> GetAllOrderSaleData()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<OrderSaleDataDto>>(
                                                                    nameof(GetAllOrderSaleData), Array.Empty<byte>()).Cast<IOrderSaleDataEntityItem>().ToList(),
                deps.Log.Value, nameof(GetAllOrderSaleData));

        /// <summary>
        /// Converts each item with the OrderSaleDataDto overload of ToDto, copying all ten fields;
        /// null becomes an empty list.
        /// </summary>
        public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk(
                                                                  nameof(AddOrderSaleData), (orderSaleDataEntityItems ?? Array.Empty<IOrderSaleDataEntityItem>()).Select(ToDto).ToList()),
                deps.Log.Value, nameof(AddOrderSaleData));

        /// <summary>
        /// Each tuple becomes an OrderSaleDataUpdateDto with its id and both volumes; for example
        /// (id, 300, 0) sends ClosedVolume 300 and CocktailsVolume 0. These volumes are ints,
        /// unlike the decimal volumes used for excise stamps.
        /// </summary>
        public void UpdateOrderSaleData(IReadOnlyCollection<(Guid Id, int ClosedVolume, int CocktailsVolume)> orderSaleDataEntityItems)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(UpdateOrderSaleData),
                                                                    (orderSaleDataEntityItems ?? Array.Empty<(Guid Id, int ClosedVolume, int CocktailsVolume)>()).Select(x => new OrderSaleDataUpdateDto
                                                                         {
                                                                             Id = x.Id, ClosedVolume = x.ClosedVolume, 
                                                                             CocktailsVolume = x.CocktailsVolume
                                                                         })
                                                                         .ToArray()),
                deps.Log.Value,
               nameof(UpdateOrderSaleData));

        /// <summary>
        /// Null ids become an empty array before sending.
        /// </summary>
        public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(RemoveOrderSaleData), 
                                                                    (orderSaleDataIds ?? Array.Empty<Guid>()).ToArray()), deps.Log.Value, nameof(RemoveOrderSaleData));

        /// <summary>
        /// Null ids become an empty array; the ids are the whole request and no flag value is sent.
        /// </summary>
        public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(SetSentToServerData), 
                                                                    (entityIds ?? Array.Empty<Guid>())
                                                                    .ToArray()), deps.Log.Value, nameof(SetSentToServerData));
        #endregion

        /// <summary>
        /// Преобразует объект реализующий <see cref="IMenuItemProductInfoEntityItem"/> в <see cref="MenuItemProductInfoDto"/>
        /// </summary>
        private static MenuItemProductInfoDto ToDto(IMenuItemProductInfoEntityItem x)
        {
            // Copies all eleven fields one to one, IsUse and Expiration included, so
            // UpdateMenuItemProductInfos sends the full state of each item.
            return new MenuItemProductInfoDto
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
        }

        /// <summary>
        /// Преобразует объект реализующий <see cref="IChestnyZnakOsuDocumentEntityItem"/> в <see cref="ChestnyZnakOsuDocumentDto"/>
        /// </summary>
        private static ChestnyZnakOsuDocumentDto ToDto(IChestnyZnakOsuDocumentEntityItem x)
        {
            // Used only by CheckOsuDocumentsState; copies the seven fields of the document, State
            // and ErrorDescription among them.
            return new ChestnyZnakOsuDocumentDto
            {
                Id = x.Id,
                CreationDateTime = x.CreationDateTime,
                RequestDateTime = x.RequestDateTime,
                ProductGroup = x.ProductGroup,
                DocumentId = x.DocumentId,
                State = x.State,
                ErrorDescription = x.ErrorDescription
            };
        }

        /// <summary>
        /// Преобразует объект реализующий <see cref="IOrderSaleDataEntityItem"/> в <see cref="OrderSaleDataDto"/>
        /// </summary>
        private static OrderSaleDataDto ToDto(IOrderSaleDataEntityItem x)
        {
            // Used by AddOrderSaleData; copies all ten fields, including IsSentToServer as the
            // entity currently holds it.
            return new OrderSaleDataDto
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
        }

        #region ILocalReturnVolumeDbOperations

        /// <summary>
        /// The operation name literal GetLocalReturnVolume is singular while the method name is
        /// plural, so it is written out rather than taken from nameof and stays unchanged if the
        /// method is renamed.
        /// </summary>
        public IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolumes()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<LocalReturnVolumeDto>>(
                                                                    "GetLocalReturnVolume", Array.Empty<byte>()).Cast<ILocalReturnVolumeEntityItem>().ToList(),
                deps.Log.Value, "GetLocalReturnVolume");

        /// <summary>
        /// Converts each item with the LocalReturnVolumeDto overload of ToDto; null becomes an
        /// empty list.
        /// </summary>
        public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(AddLocalReturnVolumes),
                                                                    (entityItems ?? Array.Empty<ILocalReturnVolumeEntityItem>()).Select(ToDto).ToList()),
                deps.Log.Value,
                nameof(AddLocalReturnVolumes));

        /// <summary>
        /// Преобразует объект реализующий <see cref="ILocalReturnVolumeEntityItem"/> в <see cref="LocalReturnVolumeDto"/>
        /// </summary>
        private static LocalReturnVolumeDto ToDto(ILocalReturnVolumeEntityItem x)
        {
            // Only three fields cross over: Id, CocktailsVolume and ProductId.
            return new LocalReturnVolumeDto
            {
                Id = x.Id,
                CocktailsVolume = x.CocktailsVolume,
                ProductId = x.ProductId
            };
        }

        /// <summary>
        /// params lets callers pass pairs directly; for example UpdateLocalReturnVolumes((p1, 50),
        /// (p2, 20)) sends two LocalReturnVolumeUpdateDto items in that order, and an explicit null
        /// becomes an empty array.
        /// </summary>
        public void UpdateLocalReturnVolumes(params (Guid ProductId, int Volume)[] productVolumes)
            => ExternalOperationsCallerHelper.Execute(() =>
            {
                var request = (productVolumes ?? Array.Empty<(Guid, int)>()).Select(x => new LocalReturnVolumeUpdateDto
                {
                    ProductId = x.ProductId,
                    Volume = x.Volume
                }).ToArray();
                // The lambda returns nothing, so Execute gets a block without a result here.
                ExternalOperationsCallerHelper.CallOk(nameof(UpdateLocalReturnVolumes),
                    request);
            }, deps.Log.Value, nameof(UpdateLocalReturnVolumes));

        /// <summary>
        /// Unlike UpdateLocalReturnVolumes, productIds is not null-coalesced, so an explicit null
        /// reaches CallOk as null, while a call with no arguments sends an empty array.
        /// </summary>
        public void DeleteLocalReturnVolumes(params Guid[] productIds)
            => ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk(nameof(DeleteLocalReturnVolumes),
                    productIds);
            }, deps.Log.Value, nameof(DeleteLocalReturnVolumes));

        #endregion ILocalReturnVolumeDbOperations

        #region ICreationBeerEgaisWriteOffActsManager

        /// <summary>
        /// Forwards the ids array untouched and returns nothing; no check is made on this side.
        /// </summary>
        public void CheckForEgaisSelectedDraughtBeerDocuments(params Guid[] ids)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(CheckForEgaisSelectedDraughtBeerDocuments), 
                                                                    ids), deps.Log.Value, nameof(CheckForEgaisSelectedDraughtBeerDocuments));

        /// <summary>
        /// Forwards the ids array untouched; no acts are built on this side.
        /// </summary>
        public void CreatePackedBeerEgaisWriteOffActs(params Guid[] ids)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(CreatePackedBeerEgaisWriteOffActs), 
                                                                    ids), deps.Log.Value, nameof(CreatePackedBeerEgaisWriteOffActs));
        #endregion

        #region PackedBeerMarkSale

        /// <summary>
        /// Reads all packed beer mark sales and returns a new List of the interface.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<PackedBeerMarkSaleDto>>(
                                                                    nameof(GetAllPackedBeerMarkSales), Array.Empty<byte>()).Cast<IPackedBeerMarkSaleEntityItem>().ToList(),
                deps.Log.Value, nameof(GetAllPackedBeerMarkSales));

        /// <summary>
        /// Same empty request and DTO type as GetAllPackedBeerMarkSales; only the operation name
        /// decides which sales come back.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk<byte[], List<PackedBeerMarkSaleDto>>(
                                                                    nameof(GetPackedBeerMarkSalesSendToEgais), Array.Empty<byte>()).Cast<IPackedBeerMarkSaleEntityItem>().ToList(),
                deps.Log.Value, nameof(GetPackedBeerMarkSalesSendToEgais));

        /// <summary>
        /// Packs the five values into CreatePackedBeerMarkSalesRequest; amount is an int here,
        /// whereas CreateCommonMarkSale takes a decimal.
        /// </summary>
        public void CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(CreatePackedBeerMarkSales), 
                                                                    new CreatePackedBeerMarkSalesRequest
                                                                                               {
                                                                                                   ProductId = productId,
                                                                                                   SaleDateTime = saleDateTime,
                                                                                                   OrderId = orderId,
                                                                                                   CafeSessionNumber = cafeSessionNumber,
                                                                                                   Amount = amount
                                                                                               }), deps.Log.Value, nameof(CreatePackedBeerMarkSales));

        /// <summary>
        /// Sales are removed by order id alone, sent as a bare Guid.
        /// </summary>
        public void RemovePackedBeerMarksByOrderId(Guid orderId)
            => ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper
                                                                .CallOk(
                                                                    nameof(RemovePackedBeerMarksByOrderId), 
                                                                    orderId), deps.Log.Value, nameof(RemovePackedBeerMarksByOrderId));

        /// <summary>
        /// Throws without sending, so the EGAIS send state of beer mark sales cannot be set through
        /// this class.
        /// </summary>
        public void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
            => throw new InvalidOperationException("Not supported for external call!");
        #endregion PackedBeerMarkSale
    }
}
