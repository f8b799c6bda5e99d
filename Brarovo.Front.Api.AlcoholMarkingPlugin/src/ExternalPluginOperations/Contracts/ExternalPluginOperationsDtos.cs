/*
 * Declares the serializable request and record types used by the plugin's external operations.
 * Each type is marked for DataContractSerializer and gives every member an explicit Order. The Dto
 * types that implement an entity item interface from Data.Interfaces can be passed directly to
 * code written against that interface, with no conversion. The Request types hold only plain
 * values, strings and arrays. No type has logic beyond auto properties, so nothing here checks
 * values. Strings, arrays and members declared nullable can all arrive as null.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    /// <summary>
    /// Holds one product with the excise stamps in ExciseStamps, plus its EAN, opening date and
    /// volume; the stamps array can be null or empty, since nothing here checks it.
    /// </summary>
    [DataContract]
    public sealed class AddOpenForBottlingRequest
    {
        /// <summary>
        /// Order values start at 1 and rise by one per member; a new member should take the next
        /// free number so the existing positions stay where they are.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ProductName { get; set; }

        [DataMember(Order = 3)]
        public string[] ExciseStamps { get; set; }

        [DataMember(Order = 4)]
        public string Ean { get; set; }

        [DataMember(Order = 5)]
        public DateTime OpeningDate { get; set; }

        [DataMember(Order = 6)]
        public decimal Volume { get; set; }
    }

    /// <summary>
    /// Implements IAmountEntityItem, so an instance can stand in wherever that interface is
    /// expected; it carries only an id and a decimal value.
    /// </summary>
    [DataContract]
    public sealed class AmountDto : IAmountEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Carries stamp-and-volume pairs as ExciseStampVolumeDto elements; LastOperationDate is
    /// nullable, so a request can leave it out.
    /// </summary>
    [DataContract]
    public sealed class BlockStrongAlcoholVolumesRequest
    {
        [DataMember(Order = 1)]
        public ExciseStampVolumeDto[] ExciseStampVolumes { get; set; }

        [DataMember(Order = 2)]
        public DateTime? LastOperationDate { get; set; }
    }

    /// <summary>
    /// Mirrors IChestnyZnakDocumentInfoEntityItem with twelve members. ConnectDateTime is
    /// non-nullable, while the expiration time, request time, both document ids and Volume are
    /// nullable and can be absent on a record.
    /// </summary>
    [DataContract]
    public sealed class ChestnyZnakDocumentInfoDto : IChestnyZnakDocumentInfoEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string CommodityMark { get; set; }

        [DataMember(Order = 4)]
        public DateTime ConnectDateTime { get; set; }

        [DataMember(Order = 5)]
        public DateTime? ExpirationDateTime { get; set; }

        [DataMember(Order = 6)]
        public DateTime? RequestDateTime { get; set; }

        [DataMember(Order = 7)]
        public Guid? ChestnyZnakDocumentId { get; set; }

        /// <summary>
        /// The same ChestnyZnakDocumentInfoState enum also types State on ChestnyZnakOsuDocumentDto
        /// and ChestnyZnakWithdrawalDocumentDto.
        /// </summary>
        [DataMember(Order = 8)]
        public ChestnyZnakDocumentInfoState ChestnyZnakState { get; set; }

        [DataMember(Order = 9)]
        public string ChestnyZnakErrorDescription { get; set; }

        [DataMember(Order = 10)]
        public Guid? BaseDocumentId { get; set; }

        [DataMember(Order = 11)]
        public EgaisSendState EgaisSendState { get; set; }

        [DataMember(Order = 12)]
        public decimal? Volume { get; set; }
    }

    /// <summary>
    /// ProductGroup is a string here, but ChestnyZnakWithdrawalDocumentDto types the member of the
    /// same name with the ProductGroup enum, so values do not carry over between them without
    /// conversion.
    /// </summary>
    [DataContract]
    public sealed class ChestnyZnakOsuDocumentDto : IChestnyZnakOsuDocumentEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public DateTime? RequestDateTime { get; set; }

        [DataMember(Order = 4)]
        public string ProductGroup { get; set; }

        [DataMember(Order = 5)]
        public Guid? DocumentId { get; set; }

        [DataMember(Order = 6)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        [DataMember(Order = 7)]
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// WithdrawalReason and ProductGroup are both enums here, unlike the string ProductGroup on the
    /// OSU document and the sale types.
    /// </summary>
    [DataContract]
    public sealed class ChestnyZnakWithdrawalDocumentDto : IChestnyZnakWithdrawalDocumentEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public DateTime? RequestDateTime { get; set; }

        [DataMember(Order = 4)]
        public WithdrawalReason WithdrawalReason { get; set; }

        [DataMember(Order = 5)]
        public ProductGroup ProductGroup { get; set; }

        [DataMember(Order = 6)]
        public Guid? DocumentId { get; set; }

        [DataMember(Order = 7)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        [DataMember(Order = 8)]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// CommodityMarks holds all marks in a single string rather than an array; this type does
        /// not define how several marks are laid out in it.
        /// </summary>
        [DataMember(Order = 9)]
        public string CommodityMarks { get; set; }

        [DataMember(Order = 10)]
        public Guid? ConnectToTapDocumentId { get; set; }
    }

    /// <summary>
    /// Records one sale with a decimal Amount; DocumentId is its only nullable member, so a sale
    /// can exist with no document linked yet.
    /// </summary>
    [DataContract]
    public sealed class CommonMarkSaleDto : ICommonMarkSaleEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public string Gtin { get; set; }

        [DataMember(Order = 3)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 4)]
        public decimal Amount { get; set; }

        [DataMember(Order = 5)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 6)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 7)]
        public string ChequeNumber { get; set; }

        [DataMember(Order = 8)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 9)]
        public string ProductGroup { get; set; }

        [DataMember(Order = 10)]
        public Guid? DocumentId { get; set; }
    }

    /// <summary>
    /// One excise stamp with its volume, used as the element type of
    /// BlockStrongAlcoholVolumesRequest.ExciseStampVolumes.
    /// </summary>
    [DataContract]
    public sealed class ExciseStampVolumeDto
    {
        [DataMember(Order = 1)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 2)]
        public decimal Volume { get; set; }
    }

    [DataContract]
    public sealed class EditTapNameRequest
    {
        [DataMember(Order = 1)]
        public Guid TapId { get; set; }

        [DataMember(Order = 2)]
        public string NewName { get; set; }
    }

    /// <summary>
    /// Expiration and Volume are nullable, so a keg can be attached to a tap with either of them
    /// left unset.
    /// </summary>
    [DataContract]
    public sealed class AddKegOnTapRequest
    {
        [DataMember(Order = 1)]
        public Guid TapId { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string MarkCode { get; set; }

        [DataMember(Order = 4)]
        public DateTime DateTime { get; set; }

        [DataMember(Order = 5)]
        public int? Expiration { get; set; }

        [DataMember(Order = 6)]
        public decimal? Volume { get; set; }
    }

    /// <summary>
    /// BaseDocumentId is required here but nullable on ChestnyZnakDocumentInfoDto, so a record with
    /// no base document cannot fill this request as it stands.
    /// </summary>
    [DataContract]
    public sealed class RecreateDraughtBeerDocumentRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string MarkCode { get; set; }

        [DataMember(Order = 3)]
        public DateTime ConnectionDateTime { get; set; }

        [DataMember(Order = 4)]
        public DateTime? ExpirationDateTime { get; set; }

        [DataMember(Order = 5)]
        public Guid BaseDocumentId { get; set; }

        [DataMember(Order = 6)]
        public decimal? Volume { get; set; }
    }

    /// <summary>
    /// Ties a withdrawal to an existing draught beer document through DraughtBeerDocumentId and
    /// names a single CommodityMark.
    /// </summary>
    [DataContract]
    public sealed class CreateDraughtBeerWithdrawalDocumentRequest
    {
        [DataMember(Order = 1)]
        public string CommodityMark { get; set; }

        [DataMember(Order = 2)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 3)]
        public Guid DraughtBeerDocumentId { get; set; }
    }

    /// <summary>
    /// Every member can be null, including IsCocktailsVolume, which is a plain required bool on
    /// IsEnoughVolumeRequest.
    /// </summary>
    [DataContract]
    public sealed class GetExciseStampOpenedDateRequest
    {
        [DataMember(Order = 1)]
        public Guid? ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 3)]
        public bool? IsCocktailsVolume { get; set; }
    }

    /// <summary>
    /// ExciseStamp is the only member that can be null; the product id, volume and cocktail flag
    /// are value types that always carry a value.
    /// </summary>
    [DataContract]
    public sealed class IsEnoughVolumeRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 3)]
        public decimal Volume { get; set; }

        [DataMember(Order = 4)]
        public bool IsCocktailsVolume { get; set; }
    }

    [DataContract]
    public sealed class ChangeExciseStampVolumeRequest
    {
        [DataMember(Order = 1)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 2)]
        public decimal Volume { get; set; }
    }

    /// <summary>
    /// Extends the stamp-and-volume pair of ChangeExciseStampVolumeRequest with a product id and
    /// name, so the stamp and volume members move to Order 3 and 4.
    /// </summary>
    [DataContract]
    public sealed class ChangeExciseStampVolumeAndProductRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ProductName { get; set; }

        [DataMember(Order = 3)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 4)]
        public decimal Volume { get; set; }
    }

    /// <summary>
    /// Expiration is a plain int here, whereas AddKegOnTapRequest makes it nullable.
    /// </summary>
    [DataContract]
    public sealed class ChangeMenuItemProductInfoExpirationRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public int Expiration { get; set; }
    }

    [DataContract]
    public sealed class CreateCommonMarkSaleRequest
    {
        [DataMember(Order = 1)]
        public string Gtin { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public decimal Amount { get; set; }

        [DataMember(Order = 4)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 5)]
        public Guid OrderId { get; set; }

        /// <summary>
        /// The member is named ChequNumber, while the matching member on CommonMarkSaleDto is
        /// ChequeNumber. Serialized names follow the property names, so the two do not line up by
        /// name.
        /// </summary>
        [DataMember(Order = 6)]
        public string ChequNumber { get; set; }

        [DataMember(Order = 7)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 8)]
        public string ProductGroup { get; set; }
    }

    /// <summary>
    /// Identifies a sale by GTIN, product, amount, order and session only, with no sale time or
    /// cheque number, unlike CreateCommonMarkSaleRequest.
    /// </summary>
    [DataContract]
    public sealed class RemoveCommonMarkSaleRequest
    {
        [DataMember(Order = 1)]
        public string Gtin { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public decimal Amount { get; set; }

        [DataMember(Order = 4)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 5)]
        public string CafeSessionNumber { get; set; }
    }

    /// <summary>
    /// MarkCodes is a single string, like CommodityMarks on ChestnyZnakWithdrawalDocumentDto, not
    /// an array.
    /// </summary>
    [DataContract]
    public sealed class CreateWithdrawalDocumentRequest
    {
        [DataMember(Order = 1)]
        public DateTime CreationDateTime { get; set; }

        [DataMember(Order = 2)]
        public WithdrawalReason WithdrawalReason { get; set; }

        [DataMember(Order = 3)]
        public ProductGroup ProductGroup { get; set; }

        [DataMember(Order = 4)]
        public string MarkCodes { get; set; }
    }

    /// <summary>
    /// Amount is an int here, while CreateCommonMarkSaleRequest and CommonMarkSaleDto use decimal.
    /// </summary>
    [DataContract]
    public sealed class CreatePackedBeerMarkSalesRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 3)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 4)]
        public string CafeSessionNumber { get; set; }

        [DataMember(Order = 5)]
        public int Amount { get; set; }
    }

    /// <summary>
    /// Volume is an int, unlike the decimal volumes on the other types in this namespace.
    /// </summary>
    [DataContract]
    public sealed class LocalReturnVolumeUpdateDto
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public int Volume { get; set; }
    }
}
