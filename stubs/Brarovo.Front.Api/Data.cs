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

    public interface IOrder
    {
        Guid Id { get; }
        OrderStatus Status { get; }
        Guid? StornedOrderId { get; }
        bool IsBanquetOrder { get; }
        Guid? ReserveId { get; }
        IReadOnlyList<IOrderItem> Items { get; }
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

    public interface IOrderModifierItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountType DiscountType { get; }
        decimal Sum { get; }
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        decimal Amount { get; }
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
    }

    public class PastOrder
    {
        public Guid Id { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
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
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
        Guid Id { get; }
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
    public class CashRegisterStatus
    {
    }

    public enum CashRegisterStatusField
    {
    }
}

namespace Brarovo.Front.Api.Data.Egais
{
    public enum ExciseStatus
    {
        InStock,
        Unavailable,
        PENDINGFORSALE,
        Opened,
        wroten_off
    }
}

namespace Brarovo.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }
}


namespace Brarovo.Front.Api.Editors
{
    public interface IEditSession
    {
    }
}

namespace Brarovo.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

