// Stand-in for the host SDK (Brarovo.Front.Api): the host's data types the plug-in reads.
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityChangeType changeType)
        {
            Entity = entity;
            ChangeType = changeType;
        }

        public T Entity { get; }
        public EntityChangeType ChangeType { get; }
    }

    public enum EntityChangeType
    {
        Added,
        Updated,
        Removed
    }

    public sealed class VoidValue
    {
        public static readonly VoidValue Instance = new VoidValue();

        private VoidValue()
        {
        }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    using Brarovo.Front.Api.Data.Assortment;
    using Brarovo.Front.Api.Data.Organization;
    using Brarovo.Front.Api.Data.Organization.Sections;

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        Guid? StornedOrderId { get; }
        bool IsBanquetOrder { get; }
        Guid? ReserveId { get; }
        DateTime? CloseTime { get; }
        IOrderType OrderType { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IAppliedDiscountItem> Discounts { get; }
    }

    public static class OrderTypeExtensions
    {
        /// <summary>
        /// An order of a delivery type (any service type other than dining in).
        /// </summary>
        public static bool IsDeliveryOrder(this IOrder order) =>
            order.OrderType != null && order.OrderType.OrderServiceType != OrderServiceTypes.DineIn;
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrderItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    /// <summary>
    /// An item directly in the order (not a modifier of another item).
    /// </summary>
    public interface IOrderRootItem : IOrderItem
    {
    }

    /// <summary>
    /// An item that is cooked: a product of some size in some amount.
    /// </summary>
    public interface IOrderCookingItem : IOrderItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        decimal Amount { get; }
    }

    public interface IOrderModifierItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> Codes { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountType DiscountType { get; }
        decimal Sum { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public interface IOrderProductItem : IOrderRootItem, IOrderCookingItem
    {
        IProduct Dish { get; }
        decimal ResultSum { get; }
        DateTime? PrintTime { get; }
        bool IsPrintTimeModifier { get; }
        IDeletionMethod DeletionMethod { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableSimpleModifiers { get; }

        /// <summary>
        /// The identification codes of each unit of the item (null when the item has none).
        /// </summary>
        IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> Codes { get; }
    }

    /// <summary>
    /// How a deleted item was removed.
    /// </summary>
    public interface IDeletionMethod
    {
        IRemovalType RemovalType { get; }
    }

    /// <summary>
    /// One identification code of an order item's unit, with how it got there.
    /// </summary>
    public sealed class IdentifierCodeEntry
    {
        public IdentifierCodeEntry(IdentifierCode code, IdentifierCodeFlags flags)
        {
            Code = code;
            Flags = flags;
        }

        public IdentifierCode Code { get; }
        public IdentifierCodeFlags Flags { get; }
    }

    public sealed class IdentifierCode
    {
        public IdentifierCode(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    [Flags]
    public enum IdentifierCodeFlags
    {
        None = 0,
        RequestedFromOperator = 1,
        Cleanup = 2
    }

    public interface IReserve
    {
        Guid Id { get; }
        ReserveStatus Status { get; }
    }

    public enum ReserveStatus
    {
        New,
        Started,
        Closed
    }

    public interface IRemovalType
    {
        Guid Id { get; }
        string Name { get; }
        WriteoffType WriteoffType { get; }
    }

    public enum WriteoffType
    {
        None,
        WriteOff
    }

    /// <summary>
    /// Data a plug-in keeps with an order under a key.
    /// </summary>
    public sealed class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }
        public bool IsPublic { get; }
    }

    /// <summary>
    /// An order of a past cafe session, kept by the host after its session was closed.
    /// </summary>
    public class PastOrder
    {
        public Guid OrderId { get; set; }
        public int Number { get; set; }
        public SourceOrderInfo SourceOrderInfo { get; set; }
        public List<PastOrderItem> Items { get; set; }
    }

    public class PastOrderItem
    {
        public Guid Id { get; set; }
        public IProduct Product { get; set; }
        public IProductSize ProductSize { get; set; }
    }

    /// <summary>
    /// The order a past order was created from.
    /// </summary>
    public class SourceOrderInfo
    {
        public Guid OrderId { get; set; }
        public int OrderNum { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    using Brarovo.Front.Api.Data.Device;

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        IMeasuringUnit MeasuringUnit { get; }
        TimeSpan? ExpirationTime { get; }
        ICookingPlaceType CookingPlaceType { get; }
        IReadOnlyList<IBarcodeContainer> BarcodeContainers { get; }
        IOuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IMeasuringUnit
    {
        string Name { get; }
    }

    public interface IBarcodeContainer
    {
        string Barcode { get; }
    }

    /// <summary>
    /// A simple modifier an order item may have, by the item's modifier scheme.
    /// </summary>
    public interface ISimpleModifier
    {
        IProduct Product { get; }
        int MinimumAmount { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
        bool CanApplyManually { get; }
        bool CanApplySelectively { get; }
        bool DiscountByFlexibleSum { get; }
    }

    public interface ICookingPlaceType
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    using Brarovo.Front.Api.Data.Device;

    public interface IHostTerminalSettings
    {
        Guid Id { get; }
        bool IsMainTerminal { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
        ITerminal MainTerminal { get; }
    }

    public interface IPointOfSale
    {
        Guid Id { get; }
        ICashRegisterInfo CashRegister { get; }
    }

    public enum OrderServiceTypes
    {
        DineIn,
        DeliveryByCourier
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITable
    {
        IRestaurantSection RestaurantSection { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        Guid Id { get; }
        string Name { get; }
        string SerialNumber { get; }
        bool IsVirtual { get; }
    }

    /// <summary>
    /// A product's foreign economic activity nomenclature (TN VED) code.
    /// </summary>
    public interface IOuterEconomicActivityNomenclatureCode
    {
        string OuterEanCode { get; }
        bool IsMarked { get; }
    }

    public sealed class CardScannedEventArgs
    {
        public CardScannedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    /// <summary>
    /// What a cash register reports about itself; only the fields asked for are filled.
    /// </summary>
    public class CashRegisterStatus
    {
        public CashRegisterStatus(int ofdDocumentNumber, int sessionNumber, string serialNumber, int? sessionStatus)
        {
            OfdDocumentNumber = ofdDocumentNumber;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            SessionStatus = sessionStatus;
        }

        public int OfdDocumentNumber { get; }
        public int SessionNumber { get; }
        public string SerialNumber { get; }
        public int? SessionStatus { get; }
    }

    public enum CashRegisterStatusField
    {
        OfdDocumentNumber,
        SessionNumber,
        SerialNumber,
        SessionStatus
    }
}

namespace Brarovo.Front.Api.Data.Egais
{
    public enum ExciseStatus
    {
        Opened,
        InStock,
        Unavailable,
        PENDINGFORSALE,
        wroten_off,
        Available,
        NoVolume,
        NotFound,
        SentToPos,
        MovedToProductionInCookingRoom,
        TransferredForProcessing,
        EmitiedExciseStampNotApplied,
        decommissioning
    }
}

namespace Brarovo.Front.Api.Data.Screens
{
    using Brarovo.Front.Api.Data.Orders;

    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }

    public interface IOrderPayScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Brarovo.Front.Api.Editors
{
    using Brarovo.Front.Api.Data.Assortment;
    using Brarovo.Front.Api.Data.Orders;

    /// <summary>
    /// Changes to orders collected to be submitted together (IOperationService.SubmitChanges).
    /// </summary>
    public interface IEditSession
    {
        bool HasChanges { get; }
        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItem orderItem, IOrder order);
        void DeleteOrderItem(IOrder order, IOrderRootItem orderItem);
        void DeleteOrderModifierItem(IOrder order, IOrderProductItem orderItem, IOrderModifierItem modifierItem);
        void DeleteDiscount(IOrder order, IAppliedDiscountItem discount);
        void AddFlexibleSumDiscount(IDiscountType discountType, IReadOnlyDictionary<IOrderProductItem, decimal> discountSums, IOrder order);
        void AddOrderExternalData(string key, ExternalDataItem externalData, IOrder order);
    }
}

namespace Brarovo.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}
