using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IOrderSaleDataEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        Guid OrderId { get; set; }
        Guid ProductId { get; set; }
        Guid MenuItemId { get; set; }
        string ExciseStamp { get; set; }
        DateTime? ChequeDate { get; set; }
        int ClosedVolume { get; set; }
        int CocktailsVolume { get; set; }
        bool IsSentToServer { get; set; }

        /// <summary>
        /// Portions of goods sold by weight; no record is made for such goods, so this is false.
        /// </summary>
        bool IsWeightProduct { get; }
        Guid? CashRegisterId { get; set; }
        /// <summary>
        /// Equality goes through this method rather than Equals; which fields count is decided by
        /// the implementation.
        /// </summary>
        bool IsEqual(IOrderSaleDataEntityItem orderSaleDataEntityItem);
    }
}
