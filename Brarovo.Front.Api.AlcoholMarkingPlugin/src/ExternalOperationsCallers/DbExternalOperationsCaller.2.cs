/*
 * Gives the plugin's data operations (keg taps, pour amounts, bottles opened for pouring,
 * excise-stamp volumes, menu-item product infos, Chestny Znak and OSU documents, common and
 * packed-beer mark sales, order sale data and local return volumes) by forwarding each call as a
 * named operation instead of touching storage here. Each method builds a request object and passes
 * it, with a fixed operation name string, to ExternalOperationsCallerHelper.CallOk inside a lambda
 * given to ExternalOperationsCallerHelper.Execute. Queries that take no input send an empty byte
 * array. List results arrive as DTO lists and are cast to the entity interfaces callers expect.
 * Most collection arguments are replaced by empty arrays when null before being copied. Besides a
 * lazily resolved logger the class keeps no state, so calls need no particular order, and a group
 * of document-state methods throw instead of forwarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using ProductGroup = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums.ProductGroup;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalOperationsCallers
{
    /// <summary>
    /// Each listed interface is met by the same forwarding pattern, so one instance can be handed
    /// out for any of them; apart from the logger field nothing is stored between calls.
    /// </summary>
    public class DbExternalOperationsCaller :
        IKegTapAndAmountDbOperations,
        IOpenForBottlingDbOperations,
        ICommonMarkDbOperations,
        IChestnyZnakExchangeManager,
        ICommonDbOperations,
        IOrderSaleDataDbOperations,
        ILocalReturnVolumeDbOperations,
        IPackedBeerMarkSaleDbOperations,
        ICreationBeerEgaisWriteOffActsManager
    {
        /// <summary>
        /// The logger is resolved from ContainerService only when Value is first read, so building
        /// this class does not require the logger to be registered yet; after that first read the
        /// same resolved instance is reused.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>);
        
        /// <summary>
        /// Places a keg on a tap and returns the Guid that the AddKegOnTap operation yields;
        /// expiration and volume may be null and are forwarded as null.
        /// </summary>
        public Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume)
        {
            // The type arguments pair the outgoing AddKegOnTapRequest with a Guid result; the Guid
            // is the lambda's result, and this method returns whatever Execute yields for it.
            return ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk<AddKegOnTapRequest,Guid>("AddKegOnTap",  new AddKegOnTapRequest
            {
                TapId = tapId,
                ProductId = productId,
                MarkCode = markCode,
                DateTime = dateTime,
                Expiration = expiration,
                Volume = volume
            }));
        }

        /// <summary>
        /// Parameter names and request fields differ here (baseDocument goes into BaseDocumentId,
        /// connectionDateTime into ConnectionDateTime), so keep this mapping in step when either
        /// side changes.
        /// </summary>
        public Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
        {
            return ExternalOperationsCallerHelper.Execute(() => ExternalOperationsCallerHelper.CallOk<RecreateDraughtBeerDocumentRequest,Guid>("RecreateDraughtBeerDocument",  new RecreateDraughtBeerDocumentRequest()
            {
                ProductId = productId,
                MarkCode = markCode,
                ConnectionDateTime = connectionDateTime,
                ExpirationDateTime = expirationDateTime,
                BaseDocumentId = baseDocument,
                Volume = volume
            }));
        }

        /// <summary>
        /// Records a withdrawal for the draught-beer document given by draughtBeerDocumentId;
        /// nothing is returned, so the caller learns of a failure only through Execute or CallOk.
        /// </summary>
        public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                // The one-type-argument CallOk is used where no result is read; the block-bodied
                // lambda makes the delegate return nothing.
                ExternalOperationsCallerHelper.CallOk<CreateDraughtBeerWithdrawalDocumentRequest>("CreateDraughtBeerWithdrawalDocument",
                    new CreateDraughtBeerWithdrawalDocumentRequest
                    {
                        CommodityMark = commodityMark,
                        CreationDateTime = creationDateTime,
                        DraughtBeerDocumentId = draughtBeerDocumentId
                    });
            });
        }

        public void AddTap(string name)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                // The tap name string itself is the payload, with no request wrapper, so the
                // AddTap operation receives a plain string.
                ExternalOperationsCallerHelper.CallOk<string>("AddTap", name);
            });
        }
        /// <summary>
        /// Renames a tap; the name argument is placed in the request's NewName field.
        /// </summary>
        public void EditTapName(Guid tapId, string name)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk<EditTapNameRequest>("EditTapName", new EditTapNameRequest
                {
                    TapId = tapId,
                    NewName = name
                });
            });
        }

        public IList<ITapKegEntityItem> GetAllKegTaps()
        {
            // CallOk yields a List<TapKegDto>; Cast converts each item lazily and ToList forces
            // that inside the lambda, so an item that does not implement ITapKegEntityItem throws
            // InvalidCastException within Execute, not later at the caller.
            return ExternalOperationsCallerHelper.Execute(() => 
                ExternalOperationsCallerHelper.CallOk<byte[], List<TapKegDto>>("GetAllKegTaps", new byte[]{ })
                    .Cast<ITapKegEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// The single TapKegDto from GetTapById is returned as ITapKegEntityItem through an
        /// implicit conversion, so no Cast step is needed.
        /// </summary>
        public ITapKegEntityItem GetTapById(Guid id)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                 ExternalOperationsCallerHelper.CallOk<Guid, TapKegDto>("GetTapById", id));
        }
        /// <summary>
        /// Only the tap Guid is sent; the keg is identified by the tap it sits on.
        /// </summary>
        public void RemoveKegFromTap(Guid tapId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk<Guid>("RemoveKegFromTap", tapId);
            });
        }

        public void RemoveTap(Guid tapId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk<Guid>("RemoveTap", tapId);
            });
        }

        /// <summary>
        /// The decimal is sent as is, with no rounding or range check here, so zero or negative
        /// values reach the AddAmount operation unchanged.
        /// </summary>
        public void AddAmount(decimal value)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk<decimal>("AddAmount", value);
            });
        }

        /// <summary>
        /// Amount entries are removed by their Guid, not by their value.
        /// </summary>
        public void RemoveAmount(Guid amountId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                ExternalOperationsCallerHelper.CallOk<Guid>("RemoveAmount", amountId);
            });
        }

        /// <summary>
        /// Same fetch, cast and copy steps as GetAllKegTaps, with AmountDto items cast to
        /// IAmountEntityItem.
        /// </summary>
        public IList<IAmountEntityItem> GetAllAmounts()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<AmountDto>>("GetAllAmounts", new byte[] { })
                    .Cast<IAmountEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// The operation name sent is GetAllOpenForBottlingEntities, not this method's name;
        /// operations are matched by the literal string, so that string is what must match the
        /// receiving side.
        /// </summary>
        public IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<OpenForBottlingDto>>("GetAllOpenForBottlingEntities", new byte[] 
                { })
                    .Cast<IOpenForBottlingEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Each (exciseStamp, volume) tuple becomes one ExciseStampVolumeDto and a null list
        /// becomes an empty array, so ExciseStampVolumes is never null. For example, [("A", 0.5),
        /// ("B", 0.25)] sends two DTOs in that order, and lastOperationDate is passed through, null
        /// included.
        /// </summary>
        public void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string exciseStamp, decimal volume)> volumesIntoClosedOrder, DateTime? lastOperationDate)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<BlockStrongAlcoholVolumesRequest>(
                    "BlockStrongAlcoholClosedOrderVolumes",
                    new BlockStrongAlcoholVolumesRequest
                    {
                        ExciseStampVolumes = (volumesIntoClosedOrder ?? Array.Empty<(string, decimal)>())
                            .Select(x => new ExciseStampVolumeDto { ExciseStamp = x.exciseStamp, Volume = x.volume }).ToArray(),
                        LastOperationDate = lastOperationDate
                    }));
        }

        /// <summary>
        /// Builds the same BlockStrongAlcoholVolumesRequest as
        /// BlockStrongAlcoholClosedOrderVolumes; only the operation name differs, and that name is
        /// what tells cocktail volumes apart from closed-order volumes.
        /// </summary>
        public void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string exciseStamp, decimal volume)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<BlockStrongAlcoholVolumesRequest>(
                    "BlockStrongAlcoholCocktailVolumes",
                    new BlockStrongAlcoholVolumesRequest
                    {
                        ExciseStampVolumes = (volumesIntoCocktails ?? Array.Empty<(string, decimal)>())
                            .Select(x => new ExciseStampVolumeDto { ExciseStamp = x.exciseStamp, Volume = x.volume }).ToArray(),
                        LastOperationDate = lastOperationDate
                    }));
        }

        /// <summary>
        /// All three arguments are nullable and sent unchanged; the nullable DateTime comes
        /// straight from CallOk, so a missing date reaches the caller as null.
        /// </summary>
        public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<GetExciseStampOpenedDateRequest, DateTime?>(
                    "GetExciseStampOpenedDate",
                    new GetExciseStampOpenedDateRequest
                    {
                        ProductId = productId,
                        ExciseStamp = exciseStamp,
                        IsCocktailsVolume = isCocktailsVolume,
                    }));
        }

        /// <summary>
        /// A null stamp list is sent as an empty array, and a non-null list is copied with ToArray,
        /// so changing the caller's list after the request is built does not change it.
        /// </summary>
        public void AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean,
            DateTime openingDate, decimal volume)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<AddOpenForBottlingRequest>(
                    "AddOpenForBottling",
                    new AddOpenForBottlingRequest
                    {
                        ProductId = productId,
                        ProductName = productName,
                        ExciseStamps = (exciseStamps ?? new List<string>()).ToArray(),
                        Ean = ean,
                        OpeningDate = openingDate,
                        Volume = volume
                    }));
        }

        /// <summary>
        /// The strong-alcohol, cocktail-liquor, keg, packed-beer and all-items menu lookups share
        /// MenuItemProductInfoDto and differ only in the operation name they send.
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        "GetStrongAlcoholMenuItemProductInfos", Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Returns the bool from the IsEnoughVolume operation; isCocktailsVolume is a plain bool
        /// here, unlike the nullable flag of GetExciseStampOpenedDate.
        /// </summary>
        public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<IsEnoughVolumeRequest, bool>(
                    "IsEnoughVolume",
                    new IsEnoughVolumeRequest
                    {
                        ProductId = productId,
                        ExciseStamp = exciseStamp,
                        Volume = volume,
                        IsCocktailsVolume = isCocktailsVolume,
                    }));
        }

        /// <summary>
        /// Sets the volume of one excise stamp and sends no product;
        /// ChangeExciseStampVolumeAndProduct also sends the product id and name.
        /// </summary>
        public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<ChangeExciseStampVolumeRequest>(
                    "ChangeExciseStampVolume",
                    new ChangeExciseStampVolumeRequest
                    {
                        ExciseStamp = exciseStamp,
                        Volume = volume,
                    }));
        }

        public void ChangeExciseStampVolumeAndProduct(Guid productId, string productName, string exciseStamp, decimal volume)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<ChangeExciseStampVolumeAndProductRequest>(
                    "ChangeExciseStampVolumeAndProduct",
                    new ChangeExciseStampVolumeAndProductRequest
                    {
                        ProductId = productId,
                        ProductName = productName,
                        ExciseStamp = exciseStamp,
                        Volume = volume,
                    }));
        }

        public IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        "GetCocktailLiquorMenuItemProductInfos", Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// The InFront variant below sends the same request type under another operation name, so
        /// whether IsActive applies to UTM or to the front is carried only by the name.
        /// </summary>
        public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<UpdateExciseStampsAvailabilityRequest>(
                    "UpdateExciseStampsAvailabilityInUtm",
                    new UpdateExciseStampsAvailabilityRequest
                    {
                        ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                        IsActive = isActiveInUtm,
                    }));
        }

        public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<UpdateExciseStampsAvailabilityRequest>(
                    "UpdateExciseStampsAvailabilityInFront",
                    new UpdateExciseStampsAvailabilityRequest
                    {
                        ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                        IsActive = isActiveInFront,
                    }));
        }

        /// <summary>
        /// Sets the sent-to-server flag for the listed stamps; a null collection is sent as an
        /// empty array.
        /// </summary>
        public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<UpdateExciseStampsIsSentToServerRequest>(
                    "UpdateExciseStampsIsSentToServer",
                    new UpdateExciseStampsIsSentToServerRequest
                    {
                        ExciseStamps = (exciseStamps ?? Array.Empty<string>()).ToArray(),
                        IsSentToServer = isSentToServer,
                    }));
        }
        
        public IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakDocumentInfoDto>>(
                        "GetAllDocuments", Array.Empty<byte>())
                    .Cast<IChestnyZnakDocumentInfoEntityItem>()
                    .ToList());
        }
        /// <summary>
        /// This query returns a response object rather than a bare list; its Documents property is
        /// what gets cast and copied. A null commodityMarks is sent as an empty array.
        /// </summary>
        public IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<GetDocumentsByCommodityMarkRequest,GetDocumentsByCommodityMarkResponse>(
                    "GetDocumentsByCommodityMark",
                    new GetDocumentsByCommodityMarkRequest
                    {
                        CommodityMarks = (commodityMarks ?? Array.Empty<string>()).ToArray(),
                    }).Documents
                    .Cast<IChestnyZnakDocumentInfoEntityItem>()
                    .ToList());
        }
       
        public IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<KegAlcoholProductDto>>(
                        "GetAllKegAlcoholProducts", Array.Empty<byte>())
                    .Cast<IKegAlcoholProductEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Added and deleted products go in one request, and either side may be null, which sends
        /// an empty array for that side. For example, added [p1] with deleted null sends
        /// AddedProducts [p1] and DeletedProducts [].
        /// </summary>
        public void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts,
            IReadOnlyCollection<Guid> deletedProducts)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<UpdateKegAlcoholProductsRequest>(
                    "UpdateKegAlcoholProducts",
                    new UpdateKegAlcoholProductsRequest
                    {
                        AddedProducts = (addedProducts ?? Array.Empty<Guid>()).ToArray(),
                        DeletedProducts = (deletedProducts ?? Array.Empty<Guid>()).ToArray(),
                    }));
        }
        /// <summary>
        /// This method and the document-state and removal methods below throw
        /// InvalidOperationException on every call, so code that gets this class through its
        /// interfaces must not call them.
        /// </summary>
        public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            throw new InvalidOperationException("Not supported for external call!");
        }
        public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            throw new InvalidOperationException("Not supported for external call!");
        }

        public void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            throw new InvalidOperationException("Not supported for external call!");
        }

        public void UpdateRequestDateTime(Guid documentId)
        {
            throw new InvalidOperationException("Not supported for external call!");
        }

        public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            throw new InvalidOperationException("Not supported for external call!");
        }

        public IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        "GetKegMenuItemProductInfos", Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList());
        }

        public IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        "GetPackedBeerAlcoholMenuItemProductInfos", Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Each item is copied into a MenuItemProductInfoDto through ToDto before sending, and a
        /// null collection becomes an empty list.
        /// </summary>
        public void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<List<MenuItemProductInfoDto>>(
                    "UpdateMenuItemProductInfos",
                    (newProducts ?? Array.Empty<IMenuItemProductInfoEntityItem>()).Select(ToDto).ToList()));
        }

        /// <summary>
        /// Select(ToDto) picks this overload because its element type is
        /// IMenuItemProductInfoEntityItem; the copy makes the payload the concrete
        /// List&lt;MenuItemProductInfoDto&gt; that CallOk is typed for.
        /// </summary>
        private static MenuItemProductInfoDto ToDto(IMenuItemProductInfoEntityItem x)
        {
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
                Expiration = x.Expiration,
            };
        }

        /// <summary>
        /// Each (id, isUse) tuple becomes one MenuItemProductInfoIsUseUpdateDto, sent as an array;
        /// for example, [(g, false)] sends one entry with Id g and IsUse false.
        /// </summary>
        public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid id, bool isUse)> productsUpdates)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<MenuItemProductInfoIsUseUpdateDto[]>(
                    "UpdateMenuItemProductInfosIsUse",
                    (productsUpdates ?? Array.Empty<(Guid id, bool isUse)>()).Select(x =>
                        new MenuItemProductInfoIsUseUpdateDto
                        {
                            Id = x.id,
                            IsUse = x.isUse
                        }).ToArray()));
        }

        /// <summary>
        /// Expiration is a non-null int here, while AddKegOnTap accepts a null expiration.
        /// </summary>
        public void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<ChangeMenuItemProductInfoExpirationRequest>(
                    "ChangeMenuItemProductInfoExpiration",
                    new ChangeMenuItemProductInfoExpirationRequest
                    {
                        ProductId = productId,
                        Expiration = expiration,
                    }));
        }
        
        /// <summary>
        /// Common mark sales arrive as CommonMarkSaleDto items and are cast to
        /// ICommonMarkSaleEntityItem; the result is a List rather than an IList.
        /// </summary>
        public List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<CommonMarkSaleDto>>(
                        "GetCommonMarkSales", Array.Empty<byte>())
                    .Cast<ICommonMarkSaleEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// productGroup is a string here, while CreateWithdrawalDocument takes the ProductGroup
        /// enum; chequNumber keeps its spelling in the ChequNumber request field.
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
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<CreateCommonMarkSaleRequest>(
                    "CreateCommonMarkSale",
                    new CreateCommonMarkSaleRequest
                    {
                        Gtin = gtin,
                        ProductId = productId,
                        Amount = amount,
                        SaleDateTime = saleDateTime,
                        OrderId = orderId,
                        ChequNumber = chequNumber,
                        CafeSessionNumber = cafeSessionNumber,
                        ProductGroup = productGroup,
                    }));
        }

        /// <summary>
        /// ProductGroup here is the Data.Interfaces.Enums type chosen by the using alias at the top
        /// of the file, and markCodes is sent as one string without splitting.
        /// </summary>
        public void CreateWithdrawalDocument(
            DateTime creationDateTime,
            WithdrawalReason withdrawalReason,
            ProductGroup productGroup,
            string markCodes)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<CreateWithdrawalDocumentRequest>(
                    "CreateWithdrawalDocument",
                    new CreateWithdrawalDocumentRequest
                    {
                        CreationDateTime = creationDateTime,
                        WithdrawalReason = withdrawalReason,
                        ProductGroup = productGroup,
                        MarkCodes = markCodes,
                    }));
        }

        public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakWithdrawalDocumentDto>>(
                        "GetAllWithdrawalDocuments", Array.Empty<byte>())
                    .Cast<IChestnyZnakWithdrawalDocumentEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Takes no input and returns nothing; an empty byte array is sent because CallOk takes a
        /// payload even when the operation needs none.
        /// </summary>
        public void CreateOsuDocuments()
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[]>("CreateOsuDocuments", Array.Empty<byte>()));
        }

        /// <summary>
        /// documents defaults to null, and null is forwarded as a null payload instead of being
        /// replaced by an empty list as in most other methods; a non-null collection goes through
        /// the IChestnyZnakOsuDocumentEntityItem ToDto overload.
        /// </summary>
        public void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<List<ChestnyZnakOsuDocumentDto>>(
                    "CheckOsuDocumentsState", documents?.Select(ToDto).ToList()));
        }

        /// <summary>
        /// A sale is named by gtin, product, amount, order and session; unlike
        /// CreateCommonMarkSale, no sale date, cheque number or product group is sent.
        /// </summary>
        public void RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<RemoveCommonMarkSaleRequest>(
                    "RemoveCommonMarkSale",
                    new RemoveCommonMarkSaleRequest
                    {
                        Gtin = gtin,
                        ProductId = productId,
                        Amount = amount,
                        OrderId = orderId,
                        CafeSessionNumber = cafeSessionNumber
                    }));
        }
        
        public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<ChestnyZnakOsuDocumentDto>>(
                        "GetAllOsuDocuments", Array.Empty<byte>())
                    .Cast<IChestnyZnakOsuDocumentEntityItem>()
                    .ToList());
        }

        public void ClearTapsVolumesAndProducts()
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[]>("ClearTapsVolumesAndProducts", Array.Empty<byte>()));
        }

        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<MenuItemProductInfoDto>>(
                        "GetAllMenuItemProductInfos", Array.Empty<byte>())
                    .Cast<IMenuItemProductInfoEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// ids is a params array sent as is: calling with no arguments sends an empty array, while
        /// passing null explicitly sends null.
        /// </summary>
        public void SendSelectedDocuments(params Guid[] ids)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("SendSelectedDocuments", ids));
        }

        public void DeleteSelectedDocument(Guid documentId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid>("DeleteSelectedDocument", documentId));
        }

        /// <summary>
        /// The DocumentType value is the whole payload and the error text comes back as a string.
        /// </summary>
        public string GetCommonError(DocumentType documentType)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<DocumentType, string>("GetCommonError", documentType));
        }

        /// <summary>
        /// Requests the sale data of one order by orderId alone and casts each OrderSaleDataDto to
        /// IOrderSaleDataEntityItem.
        /// </summary>
        public IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid, List<OrderSaleDataDto>>("GetOrderSaleData", orderId)
                    .Cast<IOrderSaleDataEntityItem>()
                    .ToList());
        }

        public IList<IOrderSaleDataEntityItem> GetAllOrderSaleData()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                    ExternalOperationsCallerHelper.CallOk<byte[], List<OrderSaleDataDto>>("GetAllOrderSaleData", Array.Empty<byte>())
                        .Cast<IOrderSaleDataEntityItem>()
                        .ToList());
        }

        /// <summary>
        /// Each entity is copied through the IOrderSaleDataEntityItem ToDto overload, so the
        /// payload is a List&lt;OrderSaleDataDto&gt;; null becomes an empty list.
        /// </summary>
        public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<List<OrderSaleDataDto>>("AddOrderSaleData",
                    (orderSaleDataEntityItems ?? Array.Empty<IOrderSaleDataEntityItem>()).Select(ToDto).ToList()));
        }

        /// <summary>
        /// Tuple elements are positional: Item1 is the record Id, Item2 the closed volume and Item3
        /// the cocktails volume. For example, (id, 500, 0) sends ClosedVolume 500 and
        /// CocktailsVolume 0; swapping the two ints swaps the volumes.
        /// </summary>
        public void UpdateOrderSaleData(IReadOnlyCollection<(Guid, int, int)> orderSaleDataEntityItems)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<OrderSaleDataUpdateDto[]>(
                    "UpdateOrderSaleData",
                    (orderSaleDataEntityItems ?? Array.Empty<(Guid, int, int)>()).Select(x =>
                        new OrderSaleDataUpdateDto
                        {
                            Id = x.Item1,
                            ClosedVolume = x.Item2,
                            CocktailsVolume = x.Item3,
                        }).ToArray()));
        }

        /// <summary>
        /// A null collection of ids becomes an empty array, so the operation receives an array in
        /// every case.
        /// </summary>
        public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("RemoveOrderSaleData",
                    (orderSaleDataIds ?? Array.Empty<Guid>()).ToArray()));
        }
        
        /// <summary>
        /// Sends entityIds to SetSentToServerData with the same null-to-empty replacement as
        /// RemoveOrderSaleData.
        /// </summary>
        public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("SetSentToServerData",
                    (entityIds ?? Array.Empty<Guid>()).ToArray()));
        }

        /// <summary>
        /// The operation name sent is GetLocalReturnVolume, singular, while the method name is
        /// plural; the string must match the receiving operation exactly.
        /// </summary>
        public IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolumes()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<LocalReturnVolumeDto>>("GetLocalReturnVolume", Array.Empty<byte>())
                    .Cast<ILocalReturnVolumeEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Entities are copied through the ILocalReturnVolumeEntityItem ToDto overload; null
        /// becomes an empty list.
        /// </summary>
        public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<List<LocalReturnVolumeDto>>("AddLocalReturnVolumes",
                    (entityItems ?? Array.Empty<ILocalReturnVolumeEntityItem>()).Select(ToDto).ToList()));
        }

        /// <summary>
        /// Copies the order-sale fields, including IsSentToServer and CashRegisterId, into an
        /// OrderSaleDataDto; AddOrderSaleData selects it through Select(ToDto).
        /// </summary>
        private static OrderSaleDataDto ToDto(IOrderSaleDataEntityItem x)
        {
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

        /// <summary>
        /// Copies the OSU document fields, including State and ErrorDescription, for
        /// CheckOsuDocumentsState.
        /// </summary>
        private static ChestnyZnakOsuDocumentDto ToDto(IChestnyZnakOsuDocumentEntityItem x)
        {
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
        /// Copies only Id, CocktailsVolume and ProductId, so AddLocalReturnVolumes sends no other
        /// property of the entity.
        /// </summary>
        private static LocalReturnVolumeDto ToDto(ILocalReturnVolumeEntityItem x)
        {
            return new LocalReturnVolumeDto
            {
                Id = x.Id,
                CocktailsVolume = x.CocktailsVolume,
                ProductId = x.ProductId
            };
        }

        /// <summary>
        /// Each (Guid, int) pair becomes ProductId and Volume, so (p, 30) sends ProductId p with
        /// Volume 30; the projection runs inside the Execute lambda, within the same Execute call
        /// as the send.
        /// </summary>
        public void UpdateLocalReturnVolumes(params (Guid, int)[] productVolumes)
        {
            ExternalOperationsCallerHelper.Execute(() =>
            {
                var products = (productVolumes ?? Array.Empty<(Guid, int)>()).Select(x =>
                    new LocalReturnVolumeUpdateDto
                    {
                        ProductId = x.Item1,
                        Volume = x.Item2,
                    }).ToArray();
                
                ExternalOperationsCallerHelper.CallOk<LocalReturnVolumeUpdateDto[]>("UpdateLocalReturnVolumes", products);
            });
        }

        /// <summary>
        /// productIds is sent as given, without the null-to-empty replacement that
        /// AddLocalReturnVolumes applies.
        /// </summary>
        public void DeleteLocalReturnVolumes(params Guid[] productIds)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("DeleteLocalReturnVolumes", productIds));
        }

        /// <summary>
        /// Like SendSelectedDocuments, this forwards the params array of document Guids unchanged.
        /// </summary>
        public void CheckForEgaisSelectedDraughtBeerDocuments(params Guid[] ids)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("CheckForEgaisSelectedDraughtBeerDocuments", ids));
        }

        /// <summary>
        /// The params Guid array is forwarded unchanged, so an explicit null reaches the operation
        /// as null.
        /// </summary>
        public void CreatePackedBeerEgaisWriteOffActs(params Guid[] ids)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid[]>("CreatePackedBeerEgaisWriteOffActs", ids));
        }

        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<PackedBeerMarkSaleDto>>(
                        "GetAllPackedBeerMarkSales", Array.Empty<byte>())
                    .Cast<IPackedBeerMarkSaleEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// Differs from GetAllPackedBeerMarkSales only in the operation name it sends; both cast
        /// PackedBeerMarkSaleDto items to IPackedBeerMarkSaleEntityItem.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
        {
            return ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<byte[], List<PackedBeerMarkSaleDto>>(
                        "GetPackedBeerMarkSalesSendToEgais", Array.Empty<byte>())
                    .Cast<IPackedBeerMarkSaleEntityItem>()
                    .ToList());
        }

        /// <summary>
        /// amount is an int count here, while CreateCommonMarkSale takes a decimal amount.
        /// </summary>
        public void CreatePackedBeerMarkSales(
            Guid productId,
            DateTime saleDateTime,
            Guid orderId, 
            string cafeSessionNumber, 
            int amount)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<CreatePackedBeerMarkSalesRequest>(
                    "CreatePackedBeerMarkSales",
                    new CreatePackedBeerMarkSalesRequest
                    {
                        ProductId = productId,
                        SaleDateTime = saleDateTime,
                        OrderId = orderId,
                        CafeSessionNumber = cafeSessionNumber,
                        Amount = amount
                    }));
        }

        /// <summary>
        /// Removes the packed-beer marks of one order; only the order Guid is sent.
        /// </summary>
        public void RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            ExternalOperationsCallerHelper.Execute(() =>
                ExternalOperationsCallerHelper.CallOk<Guid>("RemovePackedBeerMarksByOrderId", orderId));
        }
    }
}
