/*
 * A stored Chestny Znak document record for a product's commodity mark, as the keg operations
 * return it. It keeps the Chestny Znak state and error text next to a separate EGAIS send state
 * and an optional volume.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IChestnyZnakDocumentInfoEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        Guid ProductId { get; set; }
        string CommodityMark { get; set; }
        DateTime ConnectDateTime { get; set; }
        DateTime? ExpirationDateTime { get; set; }
        DateTime? RequestDateTime { get; set; }
        Guid? ChestnyZnakDocumentId { get; set; }
        ChestnyZnakDocumentInfoState ChestnyZnakState { get; set; }
        string ChestnyZnakErrorDescription { get; set; }
        Guid? BaseDocumentId { get; set; }
        EgaisSendState EgaisSendState { get; set; }
        decimal? Volume { get; set; }
    }
}
