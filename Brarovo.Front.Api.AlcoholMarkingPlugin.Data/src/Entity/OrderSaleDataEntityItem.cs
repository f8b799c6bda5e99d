/*
 * Maps one row of the OrderSaleData table. The row records how much of a product under a given
 * excise stamp went into one menu item of one order, with closed and cocktail volumes as whole
 * numbers. IsEqual compares two rows by content and ignores Id, so a newly built record can be
 * matched against a stored one that carries a different generated id.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "OrderSaleData")]
    [KnownType(typeof(OrderSaleDataEntityItem))]
    public sealed class OrderSaleDataEntityItem : IOrderSaleDataEntityItem, IDbEntity
    {
        #region IOrderSaleDataEntityItem Members
        
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid MenuItemId { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid OrderId { get; set; }

        [Column(CanBeNull = false)]
        public string ExciseStamp { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ChequeDate { get; set; }

        [Column(CanBeNull = false)]
        public int ClosedVolume { get; set; }

        [Column(CanBeNull = false)]
        public int CocktailsVolume { get; set; }
        
        [Column(CanBeNull = false, DataType = LinqToDB.DataType.Int16)]
        public bool IsSentToServer { get; set; }

        /// <summary>
        /// This property is not mapped to a column and is always false for this type, so nothing is
        /// stored or read for it.
        /// </summary>
        [NotColumn]
        public bool IsWeightProduct => false;

        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? CashRegisterId { get; set; }

        public OrderSaleDataEntityItem()
        {
            // Unlike several other entities, the parameterless constructor here also assigns a new
            // Id.
            Id = Guid.NewGuid();
        }

        public OrderSaleDataEntityItem(Guid productId, Guid menuItemId, Guid orderId, string exciseStamp, DateTime? chequeDate, int closedVolume, int cocktailsVolume, bool isSentToServer, Guid? cashRegisterId)
        {
            Id = Guid.NewGuid();
            ProductId = productId;
            MenuItemId = menuItemId;
            OrderId = orderId;
            ExciseStamp = exciseStamp;
            ChequeDate = chequeDate;
            ClosedVolume = closedVolume;
            CocktailsVolume = cocktailsVolume;
            IsSentToServer = isSentToServer;
            CashRegisterId = cashRegisterId;
        }

        /// <summary>
        /// Compares every mapped value except Id; IsWeightProduct is also left out. ExciseStamp is
        /// compared with string ==, which is ordinal and case-sensitive, so stamps that differ only
        /// in letter case count as different.
        /// </summary>
        public bool IsEqual(IOrderSaleDataEntityItem orderSaleDataEntityItem)
        {
            // A null argument returns false rather than throwing.
            if (orderSaleDataEntityItem == null)
            {
                return false;
            }

            // Nullable members use lifted equality: two null ChequeDate or two null CashRegisterId
            // values compare equal, but null against a value does not. For example, two rows that
            // both have CashRegisterId null and match in every other field give true.
            return ProductId == orderSaleDataEntityItem.ProductId
                && MenuItemId == orderSaleDataEntityItem.MenuItemId
                && OrderId == orderSaleDataEntityItem.OrderId
                && ExciseStamp == orderSaleDataEntityItem.ExciseStamp
                && ChequeDate == orderSaleDataEntityItem.ChequeDate
                && ClosedVolume == orderSaleDataEntityItem.ClosedVolume
                && CocktailsVolume == orderSaleDataEntityItem.CocktailsVolume
                && IsSentToServer == orderSaleDataEntityItem.IsSentToServer
                && CashRegisterId == orderSaleDataEntityItem.CashRegisterId;
        }
        #endregion
    }
}
