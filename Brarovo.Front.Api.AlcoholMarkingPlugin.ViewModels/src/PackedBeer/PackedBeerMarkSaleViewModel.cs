/*
 * Holds one packed beer mark sale row as an immutable record, with every value set once through
 * init accessors when the row is created.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    public class PackedBeerMarkSaleViewModel :
        ImmutableObject,
        IPackedBeerMarkSaleViewModel
    {
        public Guid Id { get; init; }
        public string ProductName { get; init; }
        public DateTime SaleDateTime { get; init; }
        public string CafeSessionNumber { get; init; }
        public string EgaisSendStateName { get; init; }
        /// <summary>
        /// Stored separately from EgaisSendStateName and not derived from it, so whoever creates
        /// the row must keep the two consistent.
        /// </summary>
        public EgaisSendState EgaisSendState { get; init; }
        public PackedBeerMarkSaleViewModel() : base()
        {
        }
    }
}
