/*
 * Converts a stored amount entity into its view model by copying only Value. A null entity throws
 * ArgumentNullException instead of producing an empty model.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    public static class AmountEntityItemExtensions
    {
        public static IAmountViewModel ToViewModel(this IAmountEntityItem entity)
        {
            if (entity is null)
                throw new ArgumentNullException(nameof(entity));

            return new AmountViewModel
            {
                Value = entity.Value
            };
        }
    }
}
