// Part of the host stand-in (Brarovo.Front.Api): orders as immutable snapshots (each change makes a new one, Revision + 1), screens, cheque results.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Screens;

namespace Brarovo.Front.Api.Host
{
    public sealed class Order : IOrder, IOrderType
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Number { get; internal set; }
        public int Revision { get; private set; }
        public OrderStatus Status { get; internal set; }
        public Guid? StornedOrderId { get; internal set; }
        public bool IsBanquetOrder { get; internal set; }
        public Guid? ReserveId { get; internal set; }
        public DateTime? CloseTime { get; internal set; }
        public OrderServiceTypes OrderServiceType { get; internal set; }
        public IOrderType OrderType => this;
        public IReadOnlyList<ITable> Tables { get; internal set; } = new ITable[0];
        public IReadOnlyList<IOrderRootItem> Items { get; internal set; } = new IOrderRootItem[0];
        public IReadOnlyList<IAppliedDiscountItem> Discounts { get; internal set; } = new IAppliedDiscountItem[0];
        public IReadOnlyDictionary<string, ExternalDataItem> ExternalData { get; internal set; } = new Dictionary<string, ExternalDataItem>();
        /// <summary>The register the order was paid on.</summary>
        public ICashRegisterInfo CashRegister { get; internal set; }
        public IEnumerable<OrderItem> LiveItems => Items.OfType<OrderItem>().Where(i => !i.Deleted);

        /// <summary>
        /// The next snapshot: change works on a copy (replacing lists, never changing them), and
        /// every item's ResultSum is computed again from prices, modifiers and discounts.
        /// </summary>
        internal Order With(Action<Order> change)
        {
            var next = (Order)MemberwiseClone();
            change(next);
            next.Revision++;
            next.Items = next.Items.OfType<OrderItem>().Select(i => i.With(x =>
                x.ResultSum = x.Price * x.Amount + x.AssignedModifiers.OfType<ModifierItem>().Sum(m => m.Price * m.Amount)
                              - next.Discounts.Sum(d => d.DiscountSumByOrderItemId.TryGetValue(x.Id, out var s) ? s : 0))).ToList();
            return next;
        }

        internal Order WithItem(Guid itemId, Action<OrderItem> change) =>
            With(o => o.Items = o.Items.Select(i => i.Id == itemId ? ((OrderItem)i).With(change) : i).ToList());
    }

    public sealed class OrderItem : IOrderProductItem
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public IProduct Product { get; internal set; }
        public IProduct Dish => Product;
        public IProductSize Size { get; internal set; }
        public decimal Amount { get; internal set; }
        public decimal Price { get; internal set; }
        public decimal ResultSum { get; internal set; }
        public DateTime? PrintTime { get; internal set; }
        public bool IsPrintTimeModifier => false;
        public bool Deleted { get; internal set; }
        public IDeletionMethod DeletionMethod { get; internal set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; internal set; } = new IOrderModifierItem[0];
        public IReadOnlyList<ISimpleModifier> AvailableSimpleModifiers => (Product as Product)?.Modifiers ?? new List<SimpleModifier>();
        public IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> Codes { get; internal set; }

        internal OrderItem With(Action<OrderItem> change)
        {
            var next = (OrderItem)MemberwiseClone();
            change(next);
            return next;
        }

        internal static IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> OperatorCodes(string[] codes) =>
            codes == null || codes.Length == 0 ? null
                : codes.Select(c => (IReadOnlyList<IdentifierCodeEntry>)new[] { new IdentifierCodeEntry(new IdentifierCode(c), IdentifierCodeFlags.RequestedFromOperator) }).ToList();
    }

    public sealed class ModifierItem : IOrderModifierItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IProduct Product { get; internal set; }
        public decimal Amount { get; internal set; }
        public decimal Price { get; internal set; }
        public bool Deleted => false;
        public IReadOnlyList<IReadOnlyList<IdentifierCodeEntry>> Codes { get; internal set; }
    }

    internal sealed class AppliedDiscount : IAppliedDiscountItem
    {
        public IDiscountType DiscountType { get; set; }
        public decimal Sum => DiscountSumByOrderItemId.Values.Sum();
        public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; }
    }

    internal sealed class DeletionMethod : IDeletionMethod
    {
        public IRemovalType RemovalType { get; set; }
    }

    /// <summary>A screen of the host that is neither the order edit nor the payment screen.</summary>
    public sealed class HostScreen : IScreen
    {
        public HostScreen(string name) => Name = name;

        public string Name { get; }
        public override string ToString() => Name;
    }

    /// <summary>The order edit screen of one order; Order is the order as it is now.</summary>
    public sealed class OrderEditScreen : IOrderEditScreen
    {
        private readonly Func<IOrder> order;
        internal OrderEditScreen(Func<IOrder> order) => this.order = order;
        public IOrder Order => order();
    }

    /// <summary>The payment screen of one order; Order is the order as it is now.</summary>
    public sealed class OrderPayScreen : IOrderPayScreen
    {
        private readonly Func<IOrder> order;
        internal OrderPayScreen(Func<IOrder> order) => this.order = order;
        public IOrder Order => order();
    }
}

namespace Brarovo.Front.Api.Host
{
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Tasks;

    /// <summary>
    /// One fiscal document the host printed for an order: the task as the cheque task processors
    /// left it, and the fiscal register's result.
    /// </summary>
    public sealed class ChequeResult
    {
        internal ChequeResult(Order order, CashRegister cashRegister, ChequeTask task, PostResult result)
        {
            Order = order;
            CashRegister = cashRegister;
            Task = task;
            Result = result;
        }

        public Order Order { get; }
        public CashRegister CashRegister { get; }
        public ChequeTask Task { get; }
        public PostResult Result { get; }
    }
}
