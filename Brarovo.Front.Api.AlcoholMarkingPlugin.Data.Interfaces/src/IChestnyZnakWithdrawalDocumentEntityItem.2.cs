/*
 * A stored withdrawal document record. Its reason and product group are enums, and it has an
 * optional link to a tap document.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IChestnyZnakWithdrawalDocumentEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        DateTime CreationDateTime { get; set; }
        DateTime? RequestDateTime { get; set; }
        WithdrawalReason WithdrawalReason { get; set; }
        ProductGroup ProductGroup { get; set; }
        Guid? DocumentId { get; set; }
        ChestnyZnakDocumentInfoState State { get; set; }
        string ErrorDescription { get; set; }
        /// <summary>
        /// All marks sit in one string, matching the single markCodes string that
        /// CreateWithdrawalDocument takes.
        /// </summary>
        string CommodityMarks { get; set; }
        Guid? ConnectToTapDocumentId { get; set; }
    }
}
