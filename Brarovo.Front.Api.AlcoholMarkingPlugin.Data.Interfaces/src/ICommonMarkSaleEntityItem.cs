using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    /// Запросы на выгрузку в Честный Знак документов продажи продуктов товарных групп, отличных от алкоголя.
    /// </summary>
    public interface ICommonMarkSaleEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        string Gtin { get; set; }
        Guid ProductId { get; set; }
        decimal Amount { get; set; }
        DateTime SaleDateTime { get; set; }
        Guid OrderId { get; set; }
        string ChequeNumber { get; set; }
        string CafeSessionNumber { get; set; }
        /// <summary>
        /// Stored as a string; GetChestnyZnakString gives the matching text for a ProductGroup
        /// value.
        /// </summary>
        string ProductGroup { get; set; }
        /// <summary>
        /// Null until UpdateCommonMarkSalesDocumentId assigns an id.
        /// </summary>
        Guid? DocumentId { get; set; }
    }
}
