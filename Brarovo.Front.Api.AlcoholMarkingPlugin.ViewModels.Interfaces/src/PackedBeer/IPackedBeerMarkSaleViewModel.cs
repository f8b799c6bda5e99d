/*
 * A read-only row for a packed beer mark sale: id, product, sale time, session number, and the
 * EGAIS send state as an enum and as a display name.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    public interface IPackedBeerMarkSaleViewModel
    {
        Guid Id { get; }
        string ProductName { get; }
        DateTime SaleDateTime { get; }
        string CafeSessionNumber { get; }
        string EgaisSendStateName { get; }
        EgaisSendState EgaisSendState { get; }
    }
}
