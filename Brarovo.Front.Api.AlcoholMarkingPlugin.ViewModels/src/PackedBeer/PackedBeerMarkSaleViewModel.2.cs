/*
 * Immutable description of one packed beer sale for the sales list: its id, product, sale time,
 * cafe session number and EGAIS send state.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    public class PackedBeerMarkSaleViewModel : ImmutableObject, IPackedBeerMarkSaleViewModel
    {
        public Guid Id { get; init; }

        public string ProductName { get; init; }

        public DateTime SaleDateTime { get; init; }

        public string CafeSessionNumber { get; init; }

        /// <summary>
        /// The display name and the enum state are set separately by whoever builds the object, and
        /// nothing here keeps them in step.
        /// </summary>
        public string EgaisSendStateName { get; init; }

        public EgaisSendState EgaisSendState { get; init; }
    }
}
