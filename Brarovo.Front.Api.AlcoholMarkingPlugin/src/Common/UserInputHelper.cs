/*
 * Asks the user through popups to pick a tap or an amount for an order line. Each method skips the
 * popup when the list has zero or one entry: with none it shows an error and returns null, and
 * with one it returns that entry directly. With several entries, a chooser repeats until something
 * is picked or the user confirms cancelling, which yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class UserInputHelper
    {
        internal static ITapKegEntityItem InputTap(IViewManager vm, IList<ITapKegEntityItem> taps, string orderProductItemName, decimal orderProductItemAmount)
        {
            ITapKegEntityItem GetTapEntityItem()
            {
                ITapKegEntityItem selectedTap;
                do
                {
                    selectedTap = vm.ShowChooserPopup(
                        string.Format(UIResources.SelectTapFormat, orderProductItemName),
                        taps,
                        i => i.Name,
                        taps.First(),
                        ButtonWidth.OneToThird);
                    // A null pick leads to a confirmation popup; a true answer ends the loop with
                    // null, otherwise the chooser is shown again.
                    if (selectedTap != null) continue;
                    if (vm.ShowOkCancelPopup(UIResources.Warning, string.Format(UIResources.CancelAddOrderProductItemFormat, orderProductItemName, orderProductItemAmount)))
                        break;
                }
                while (selectedTap == null);
                return selectedTap;
            }

            switch (taps.Count)
            {
                case 0:
                    vm.ShowErrorPopup(string.Format(UIResources.TapForProductNotFoundErrorFormat, orderProductItemName));
                    return null;

                case 1:
                    return taps.First();

                default:
                    return GetTapEntityItem();
            }
        }

        internal static IAmountEntityItem InputAmount(IViewManager vm, IReadOnlyCollection<IAmountEntityItem> amounts, string orderProductItemName, decimal orderProductItemAmount)
        {
            IAmountEntityItem GetDefaultAmountEntityItem()
            {
                // The chooser lists an item built from the line amount ahead of the configured
                // amounts, so two configured amounts give three buttons.
                var choices = new List<IAmountEntityItem>
                {
                    AlcoholMarkingPluginStorageHelper.CreateDefaultAmountEntityItem(orderProductItemAmount)
                };
                choices.AddRange(amounts);

                IAmountEntityItem selectedAmount;
                do
                {
                    selectedAmount = vm.ShowChooserPopup(
                        string.Format(UIResources.SelectAmountFormat, orderProductItemName),
                        choices,
                        i => i.Id == Guid.Empty ? string.Format(UIResources.SubmitSelectedAmountFormat, i.Value) : i.Value.ToString("F3"),
                        amounts.First(),
                        ButtonWidth.OneToThird);
                    // As with taps, a null pick asks for confirmation before giving up.
                    if (selectedAmount != null) continue;
                    if (vm.ShowOkCancelPopup(UIResources.Warning, string.Format(UIResources.CancelAddOrderProductItemFormat, orderProductItemName, orderProductItemAmount)))
                        break;
                }
                while (selectedAmount == null);
                return selectedAmount;
            }

            switch (amounts.Count)
            {
                case 0:
                    vm.ShowErrorPopup(UIResources.AmountsNotConfiguredError);
                    return null;

                case 1:
                    // A single configured amount is returned without asking.
                    return amounts.Single();

                default:
                    return GetDefaultAmountEntityItem();
            }
        }
    }
}
