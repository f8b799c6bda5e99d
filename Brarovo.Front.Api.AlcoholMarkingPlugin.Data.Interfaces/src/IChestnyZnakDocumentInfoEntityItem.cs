/*
 * Database entity for one Chestny Znak commodity mark tied to a product. It tracks the mark's
 * document request and check state, and separately its EGAIS write-off state.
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
        /// <summary>
        /// Kept apart from ChestnyZnakState, so the EGAIS write-off progress can differ from the
        /// Chestny Znak document result.
        /// </summary>
        EgaisSendState EgaisSendState { get; set; }
        decimal? Volume { get; set; }
    }
}
