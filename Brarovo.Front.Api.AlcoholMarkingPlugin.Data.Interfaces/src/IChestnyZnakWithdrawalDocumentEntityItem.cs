/*
 * Database entity for a Chestny Znak withdrawal document. It records the reason, the product group
 * and the commodity marks. It also tracks the request state and any error description.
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
        string CommodityMarks { get; set; }
        Guid? ConnectToTapDocumentId { get; set; }
    }
}
