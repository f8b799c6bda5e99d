/*
 * A stored packed-beer sale of one product in an order and a cafe session, with its EGAIS send
 * state.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IPackedBeerMarkSaleEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        Guid ProductId { get; set; }
        DateTime SaleDateTime { get; set; }
        Guid OrderId { get; set; }
        string CafeSessionNumber { get; set; }
        EgaisSendState EgaisSendState { get; set; }
    }
}
