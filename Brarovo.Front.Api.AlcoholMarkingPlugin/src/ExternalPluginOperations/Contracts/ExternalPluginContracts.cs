/*
 * Wire contracts for the plugin's external operations. Result wrappers carry success or error
 * details back to the caller, and the other types carry requests and records. Types marked
 * DataContract give every member an explicit Order, so the serialized member order comes from the
 * attribute rather than from where the property sits in the class. Many records implement entity
 * item interfaces, so they can be used wherever those interfaces are expected. The classes without
 * attributes are plain twins for JSON use with Newtonsoft. Results are built only through Ok and
 * Fail, and callers read them through EnsureSuccess in ExternalOperationResultHelpers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    /// <summary>
    /// Success flag plus error details. Every field is set only by Ok or Fail.
    /// </summary>
    [DataContract]
    public sealed class OperationResultDto : IOperationResult
    {
        /// <summary>
        /// Only Ok sets this to true. An instance made with new and no initializer reads false
        /// here, and EnsureSuccess treats that as a failure.
        /// </summary>
        [DataMember(Order = 1)]
        public bool Success { get; set; }

        /// <summary>
        /// EnsureSuccess reads only this error field. ErrorType and ErrorStack travel with the
        /// result, but that helper never inspects them.
        /// </summary>
        [DataMember(Order = 2)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Holds the namespace-qualified type name from Type.FullName, without the assembly name.
        /// </summary>
        [DataMember(Order = 3)]
        public string ErrorType { get; set; }

        [DataMember(Order = 4)]
        public string ErrorStack { get; set; }

        /// <summary>
        /// The error fields are left null, and only Success is set.
        /// </summary>
        public static OperationResultDto Ok()
        {
            return new OperationResultDto
            {
                Success = true
            };
        }

        /// <summary>
        /// A null exception is accepted and yields Success false with all three error fields null.
        /// ErrorStack holds the full ToString text, including inner exceptions.
        /// </summary>
        public static OperationResultDto Fail(Exception e)
        {
            return new OperationResultDto
            {
                Success = false,
                ErrorMessage = e?.Message,
                ErrorType = e?.GetType().FullName,
                ErrorStack = e?.ToString()
            };
        }
    }

    /// <summary>
    /// Как OperationResultDto обертка над результатом его код результата стандартный - bool
    /// </summary>
    [DataContract]
    public sealed class OperationResultDto<T> : IOperationResult
    {
        /// <summary>
        /// Success comes first at order 1, as in the non-generic result, so the flag sits at the
        /// same position in both wrappers.
        /// </summary>
        [DataMember(Order = 1)]
        public bool Success { get; set; }

        /// <summary>
        /// Value sits at order 2, so the error fields are numbered one higher than in the
        /// non-generic result.
        /// </summary>
        [DataMember(Order = 2)]
        public T Value { get; set; }

        [DataMember(Order = 3)]
        public string ErrorMessage { get; set; }

        [DataMember(Order = 4)]
        public string ErrorType { get; set; }

        [DataMember(Order = 5)]
        public string ErrorStack { get; set; }

        /// <summary>
        /// A success can carry a null or default value. Callers must therefore read Success, not
        /// test Value, to tell a success from a failure.
        /// </summary>
        public static OperationResultDto<T> Ok(T value)
        {
            return new OperationResultDto<T>
            {
                Success = true,
                Value = value
            };
        }

        /// <summary>
        /// Value is reset to default, so read it only after checking Success.
        /// </summary>
        public static OperationResultDto<T> Fail(Exception e)
        {
            return new OperationResultDto<T>
            {
                Success = false,
                Value = default,
                ErrorMessage = e?.Message,
                ErrorType = e?.GetType().FullName,
                ErrorStack = e?.ToString()
            };
        }
    }

    /// <summary>
    /// Applies one flag value to every listed stamp.
    /// </summary>
    [DataContract]
    public sealed class UpdateExciseStampsIsSentToServerRequest
    {
        /// <summary>
        /// No initializer, so the array is null unless the sender sets it.
        /// </summary>
        [DataMember(Order = 1)]
        public string[] ExciseStamps { get; set; }

        [DataMember(Order = 2)]
        public bool IsSentToServer { get; set; }
    }

    /// <summary>
    /// One product line of the inventory draft, with its display name and a bottle count.
    /// </summary>
    [DataContract]
    public sealed class InventarisationDraftProductDto : IInventarisationDraftProductEntityItem
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public string ProductName { get; set; }

        [DataMember(Order = 3)]
        public int BottleCount { get; set; }
    }

    [DataContract]
    public sealed class InventarisationDraftBottleDto : IInventarisationDraftBottleEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        /// <summary>
        /// An int position for the bottle, kept separate from the Id Guid that identifies the
        /// record.
        /// </summary>
        [DataMember(Order = 3)]
        public int BottleNumber { get; set; }

        /// <summary>
        /// Volumes are int here and in the local return and sale records, but decimal? in the
        /// bottling and keg records.
        /// </summary>
        [DataMember(Order = 4)]
        public int? Volume { get; set; }
    }

    /// <summary>
    /// Orders skip 3. Renumbering would change the serialized member order.
    /// </summary>
    [DataContract]
    public sealed class InventarisationDraftLockDto : IInventarisationDraftLockEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable, unlike the non-nullable TerminalId in the lock requests that set or renew this
        /// lock.
        /// </summary>
        [DataMember(Order = 2)]
        public Guid? TerminalId { get; set; }

        [DataMember(Order = 4)]
        public string UserName { get; set; }

        /// <summary>
        /// Both times are DateTime? with no kind stated here, so writer and reader must agree on
        /// whether they are UTC or local.
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime? LastRenewalTime { get; set; }

        [DataMember(Order = 6)]
        public DateTime? LastActivityTime { get; set; }

        [DataMember(Order = 7)]
        public Guid? DraftLastChangedByTerminalId { get; set; }
    }

    /// <summary>
    /// Carries whole product and bottle lists together with the terminal that sends them.
    /// </summary>
    [DataContract]
    public sealed class ReplaceInventarisationDraftRequest
    {
        /// <summary>
        /// Neither list has an initializer, so either one is null when the sender leaves it unset.
        /// </summary>
        [DataMember(Order = 1)]
        public List<InventarisationDraftProductDto> Products { get; set; }

        [DataMember(Order = 2)]
        public List<InventarisationDraftBottleDto> Bottles { get; set; }

        [DataMember(Order = 3)]
        public Guid TerminalId { get; set; }
    }

    /// <summary>
    /// Pairs a product with stamp volumes and an optional date of the last operation.
    /// </summary>
    [DataContract]
    public sealed class BlockInventarisedVolumesAndRemoveDraftProductRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        /// <summary>
        /// One request can carry volumes for several stamps of the same product.
        /// </summary>
        [DataMember(Order = 2)]
        public ExciseStampVolumeDto[] ExciseStampVolumes { get; set; }

        /// <summary>
        /// Nullable, so the date can be omitted.
        /// </summary>
        [DataMember(Order = 3)]
        public DateTime? LastOperationDate { get; set; }
    }

    [DataContract]
    public sealed class RemoveInventarisationDraftProductRequest
    {
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 2)]
        public Guid TerminalId { get; set; }
    }

    [DataContract]
    public sealed class TryAcquireInventarisationDraftLockRequest
    {
        [DataMember(Order = 1)]
        public Guid TerminalId { get; set; }

        /// <summary>
        /// Sent together with the terminal id, so the lock can hold both who took it and from
        /// where.
        /// </summary>
        [DataMember(Order = 2)]
        public string UserName { get; set; }
    }

    [DataContract]
    public sealed class RenewInventarisationDraftLockRequest
    {
        [DataMember(Order = 1)]
        public Guid TerminalId { get; set; }

        /// <summary>
        /// Carries a user activity flag on each renewal, apart from the terminal id.
        /// </summary>
        [DataMember(Order = 2)]
        public bool HasUserActivity { get; set; }
    }

    [DataContract]
    public sealed class ForceTakeOverInventarisationDraftLockRequest
    {
        [DataMember(Order = 1)]
        public Guid TerminalId { get; set; }

        [DataMember(Order = 2)]
        public string UserName { get; set; }

        /// <summary>
        /// A plain Guid, not Guid?, so a value is always present in the request, even though the
        /// lock's own TerminalId can be null.
        /// </summary>
        [DataMember(Order = 3)]
        public Guid ExpectedOwnerTerminalId { get; set; }
    }

    [DataContract]
    public sealed class KegAlcoholProductDto : IKegAlcoholProductEntityItem
    {
        /// <summary>
        /// A keg product record holds only the product id.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }
    }

    [DataContract]
    public sealed class LocalReturnVolumeDto : ILocalReturnVolumeEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        /// <summary>
        /// An int volume paired with a product, like the int volumes in the sale records.
        /// </summary>
        [DataMember(Order = 2)]
        public int CocktailsVolume { get; set; }

        [DataMember(Order = 3)]
        public Guid ProductId { get; set; }
    }

    /// <summary>
    /// Sends a delta of product ids to add and to delete, not the full set.
    /// </summary>
    [DataContract]
    public sealed class UpdateKegAlcoholProductsRequest
    {
        /// <summary>
        /// Neither array has an initializer, so a side that is not sent arrives as null rather than
        /// empty.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid[] AddedProducts { get; set; }

        [DataMember(Order = 2)]
        public Guid[] DeletedProducts { get; set; }
    }

    [DataContract]
    public sealed class MenuItemProductInfoDto : IMenuItemProductInfoEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid RawProductId { get; set; }

        [DataMember(Order = 3)]
        public string RawProductArt { get; set; }

        [DataMember(Order = 4)]
        public string RawProductName { get; set; }

        [DataMember(Order = 5)]
        public Guid MenuItemId { get; set; }

        [DataMember(Order = 6)]
        public Guid? SizeId { get; set; }

        [DataMember(Order = 7)]
        public decimal Volume { get; set; }

        [DataMember(Order = 8)]
        public string Comment { get; set; }

        [DataMember(Order = 9)]
        public bool IsUse { get; set; }

        /// <summary>
        /// Carried as the enum here. The JSON twin carries the int value, so converting between the
        /// two needs an explicit cast.
        /// </summary>
        [DataMember(Order = 10)]
        public AlcoholProductType AlcoholProductType { get; set; }

        [DataMember(Order = 11)]
        public int? Expiration { get; set; }
    }

    [DataContract]
    public sealed class MenuItemProductInfoIsUseUpdateDto
    {
        /// <summary>
        /// Holds only the id and the IsUse flag of a product info record.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public bool IsUse { get; set; }
    }

    /// <summary>
    /// Same fields as MenuItemProductInfoDto but with no data contract attributes, for JSON use.
    /// AlcoholProductType is carried as its int value.
    /// </summary>
    public sealed class MenuItemProductInfoJsonDto
    {
        /// <summary>
        /// Without attributes, Newtonsoft names each JSON member after its property.
        /// </summary>
        public Guid Id { get; set; }

        public Guid RawProductId { get; set; }

        public string RawProductArt { get; set; }

        public string RawProductName { get; set; }

        public Guid MenuItemId { get; set; }

        public Guid? SizeId { get; set; }

        public decimal Volume { get; set; }

        public string Comment { get; set; }

        public bool IsUse { get; set; }

        /// <summary>
        /// The int form of the AlcoholProductType enum.
        /// </summary>
        public int AlcoholProductType { get; set; }

        public int? Expiration { get; set; }
    }

    /// <summary>
    /// Plain flags without data contract attributes, one per marking kind.
    /// </summary>
    public sealed class MarkingUsageFlagsDto
    {
        /// <summary>
        /// Four independent bools, so any mix of marking kinds can be switched on at once.
        /// </summary>
        public bool IsUseDraughtBeer { get; set; }

        public bool IsUseStrongAlcohol { get; set; }

        public bool IsUsePackedBeer { get; set; }

        public bool IsUseCommonMark { get; set; }
    }

    /// <summary>
    /// A bottle open for pouring, with three nullable decimal volumes plus separate front and UTM
    /// activity flags.
    /// </summary>
    [DataContract]
    public sealed class OpenForBottlingDto : IOpenForBottlingEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 3)]
        public string Name { get; set; }

        [DataMember(Order = 4)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 5)]
        public string Ean { get; set; }

        [DataMember(Order = 6)]
        public DateTime? OpeningDate { get; set; }

        [DataMember(Order = 7)]
        public decimal? Volume { get; set; }

        [DataMember(Order = 8)]
        public decimal? CocktailsVolume { get; set; }

        [DataMember(Order = 9)]
        public decimal? VolumeInClosedOrder { get; set; }

        /// <summary>
        /// Stored apart from IsActiveInFront, so the two states can differ for the same bottle.
        /// </summary>
        [DataMember(Order = 10)]
        public bool IsActiveInUtm { get; set; }

        [DataMember(Order = 11)]
        public bool IsActiveInFront { get; set; }

        [DataMember(Order = 12)]
        public DateTime? LastOperationDate { get; set; }

        /// <summary>
        /// The same flag that UpdateExciseStampsIsSentToServerRequest sets in bulk by stamp.
        /// </summary>
        [DataMember(Order = 13)]
        public bool IsSentToServer { get; set; }
    }

    /// <summary>
    /// A sale record for one stamp within an order, with int volumes and a send flag.
    /// </summary>
    [DataContract]
    public sealed class OrderSaleDataDto : IOrderSaleDataEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 3)]
        public Guid ProductId { get; set; }

        [DataMember(Order = 4)]
        public Guid MenuItemId { get; set; }

        [DataMember(Order = 5)]
        public string ExciseStamp { get; set; }

        [DataMember(Order = 6)]
        public DateTime? ChequeDate { get; set; }

        [DataMember(Order = 7)]
        public int ClosedVolume { get; set; }

        [DataMember(Order = 8)]
        public int CocktailsVolume { get; set; }

        [DataMember(Order = 9)]
        public bool IsSentToServer { get; set; }

        /// <summary>
        /// Has no DataMember and only a getter, so it is never serialized and reads false on every
        /// side.
        /// </summary>
        public bool IsWeightProduct => false;

        /// <summary>
        /// Declared after IsWeightProduct, but its order 10 attribute places it last in the
        /// serialized form.
        /// </summary>
        [DataMember(Order = 10)]
        public Guid? CashRegisterId { get; set; }

        /// <summary>
        /// Compares every field one by one. The stamp comparison is ordinal and case-sensitive. Two
        /// null nullable values count as equal, and a null argument gives false.
        /// </summary>
        public bool IsEqual(IOrderSaleDataEntityItem orderSaleDataEntityItem)
        {
            // The guard runs before any member is read, so a null argument returns false instead
            // of throwing.
            if (orderSaleDataEntityItem == null)
            {
                return false;
            }

            // The && chain stops at the first mismatch. IsWeightProduct is not compared, and for
            // this type it is always false anyway.
            return Id == orderSaleDataEntityItem.Id &&
                   OrderId == orderSaleDataEntityItem.OrderId &&
                   ProductId == orderSaleDataEntityItem.ProductId &&
                   MenuItemId == orderSaleDataEntityItem.MenuItemId &&
                   string.Equals(ExciseStamp, orderSaleDataEntityItem.ExciseStamp, StringComparison.Ordinal) &&
                   Nullable.Equals(ChequeDate, orderSaleDataEntityItem.ChequeDate) &&
                   ClosedVolume == orderSaleDataEntityItem.ClosedVolume &&
                   CocktailsVolume == orderSaleDataEntityItem.CocktailsVolume &&
                   IsSentToServer == orderSaleDataEntityItem.IsSentToServer &&
                   Nullable.Equals(CashRegisterId, orderSaleDataEntityItem.CashRegisterId);
        }
    }

    /// <summary>
    /// Carries only the id and the two volumes of a sale record.
    /// </summary>
    [DataContract]
    public sealed class OrderSaleDataUpdateDto
    {
        /// <summary>
        /// Carries only the two volumes, so an update through this type cannot change the stamp,
        /// the order or the send flag.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public int ClosedVolume { get; set; }

        [DataMember(Order = 3)]
        public int CocktailsVolume { get; set; }
    }

    [DataContract]
    public sealed class PackedBeerMarkSaleDto : IPackedBeerMarkSaleEntityItem
    {
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Not nullable, unlike most dates in these contracts, so every packed beer sale carries a
        /// time.
        /// </summary>
        [DataMember(Order = 3)]
        public DateTime SaleDateTime { get; set; }

        [DataMember(Order = 4)]
        public Guid OrderId { get; set; }

        [DataMember(Order = 5)]
        public string CafeSessionNumber { get; set; }

        /// <summary>
        /// An enum for the send state, where most other records here use a bool IsSentToServer.
        /// </summary>
        [DataMember(Order = 6)]
        public EgaisSendState EgaisSendState { get; set; }
    }

    [DataContract]
    public sealed class TapKegDto : ITapKegEntityItem
    {
        /// <summary>
        /// A tap record whose ProductId is nullable.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 2)]
        public string Name { get; set; }

        [DataMember(Order = 3)]
        public Guid? ProductId { get; set; }

        [DataMember(Order = 4)]
        public string CommodityMark { get; set; }

        /// <summary>
        /// The property shares its name with the System.DateTime type, so code in this class that
        /// means the type may need the full name to stay clear.
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime? DateTime { get; set; }

        [DataMember(Order = 6)]
        public int? Expiration { get; set; }

        /// <summary>
        /// A decimal? volume, unlike the int? volume of the draft bottle.
        /// </summary>
        [DataMember(Order = 7)]
        public decimal? Volume { get; set; }
    }

    /// <summary>
    /// Same fields as TapKegDto with no data contract attributes, for JSON use.
    /// </summary>
    public sealed class TapKegJsonDto
    {
        /// <summary>
        /// Without attributes, Newtonsoft maps these members by property name, and DateTime and
        /// Expiration stay nullable in JSON.
        /// </summary>
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ProductId { get; set; }

        public string CommodityMark { get; set; }

        public DateTime? DateTime { get; set; }

        public int? Expiration { get; set; }

        public decimal? Volume { get; set; }
    }

    /// <summary>
    /// Sets one availability value for every listed stamp.
    /// </summary>
    [DataContract]
    public sealed class UpdateExciseStampsAvailabilityRequest
    {
        /// <summary>
        /// Like the sent-to-server request, a single bool applies to every stamp in the array.
        /// </summary>
        [DataMember(Order = 1)]
        public string[] ExciseStamps { get; set; }

        [DataMember(Order = 2)]
        public bool IsActive { get; set; }
    }
}
