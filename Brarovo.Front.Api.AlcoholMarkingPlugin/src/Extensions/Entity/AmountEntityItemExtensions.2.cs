/*
 * Maps an amount entity to a new amount view model whose Value is copied from the entity. A null
 * entity throws ArgumentNullException instead of yielding an empty model.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Amounts;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    internal static class AmountEntityItemExtensions
    {
        #region Public methods

        public static IAmountViewModel ToViewModel(this IAmountEntityItem entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The view model is created fresh on each call, so changing it does not alter the
            // entity.
            return new AmountViewModel
            {
                Value = entity.Value
            };
        }

        #endregion
    }
}
