/*
 * Provides two shared helpers to the settings-and-operations classes that derive from it. The
 * first is a numeric prompt that keeps asking until the value is in range or the user cancels. The
 * second shows a product selection window, saves the chosen alcohol-in-use flags, logs the flags
 * that changed and confirms with a popup. The constructor stores the dependencies and reads the
 * host terminal settings once, so subclasses can use both.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Базовый класс для создания операций и настроек.
    /// </summary>
    public class BaseSettingsAndOperations
    {
        protected readonly IBaseSettingsAndOperationsDependencies ui;
        protected readonly IHostTerminalSettings terminal;

        protected BaseSettingsAndOperations(IBaseSettingsAndOperationsDependencies deps)
        {
            ui = deps;
            // The terminal settings are fetched once, during construction, and kept in a readonly
            // field; subclasses use its Id and IsMainTerminal.
            terminal = deps.PluginOperations.Value.GetHostTerminalSettings();
        }

        /// <returns>true если была введена корректная информация; false если прервано</returns>
        protected bool TryInputNumberInRange(IViewManager viewManager, string title, int currentValue, int min, int max,
            out int value)
        {
            // The loop ends only on cancel or on an accepted value. After each out-of-range entry,
            // the dialog opens again prefilled with currentValue, not with the rejected number.
            while (true)
            {
                var inputResult = viewManager.ShowInputDialog(title, textInputType: InputDialogTypes.Number,
                    value: currentValue) as NumberInputDialogResult;
                // The as-cast gives null both when the dialog returns nothing and when it returns
                // another result type; both are treated as a cancel.
                if (inputResult == null)
                {
                    ui.Log.Value.Info($"Input for [{title}] cancelled, value not changed.");
                    // An out parameter must be assigned, so 0 is returned here with false; callers
                    // should ignore it.
                    value = default;
                    return false;
                }
                else if (inputResult.Number >= min && inputResult.Number <= max)
                {
                    // Both bounds are inclusive. With min 10 and max 1440, both 10 and 1440 are
                    // accepted, and 9 is rejected.
                    value = inputResult.Number;
                    return true;
                }
                else
                {
                    // The format arguments are passed as entered value, min, max, in that order.
                    string errmsg = string.Format(UIResources.ErrorValueOutOfRangeFormat, inputResult.Number,
                        min, max);
                    ui.Log.Value.Warn($"Input value [{inputResult.Number}] for [{title}] is out of allowed range [{min}..{max}].");
                    viewManager.ShowErrorPopup(errmsg);
                }
            }
        }

        protected void UpdateMenuItemProductInfos(IViewManager viewManager,
            IList<IMenuItemProductInfoEntityItem> products,
            string successMessage, string title = null)
        {
            // Each entity is turned into a view model; title may be null.
            var selectionVm = new MenuItemProductInfoSelectionViewModel(
                products.Select(p => p.ToViewModel()).ToList(), title);

            ui.WindowsShower.Value.Show(selectionVm);

            var productsForSave = selectionVm.Result;
            // A null Result ends the method with nothing saved, logged or shown.
            if (productsForSave == null) return;

            // Every returned product is written as an (Id, IsAlcoholInUse) pair, not only the ones
            // that were toggled.
            ui.KegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfosIsUse(
                productsForSave.Select(p => (p.Id, p.IsAlcoholInUse)).ToList());

            var changedProducts = new List<IMenuItemProductInfoViewModel>();
            foreach (var oldProduct in products)
            {
                // Single throws if Result lacks an original product's Id or holds it twice, so the
                // selection must return exactly one item per product.
                var newProducts = productsForSave.Single(p => p.Id == oldProduct.Id);

                // Only products whose new flag differs from the entity's IsUse are collected, and
                // they are used just for the log line.
                if (newProducts.IsAlcoholInUse != oldProduct.IsUse)
                {
                    changedProducts.Add(newProducts);
                }
            }

            // Each logged product shows its Comment, or its ProductName when the comment is null
            // or empty.
            ui.Log.Value.Info($"Nomenclature updated successful. " +
                              $"New IsUse states: {string.Join(", ", changedProducts.Select(p => $"[{p.Id}({(string.IsNullOrEmpty(p.Comment) ? p.ProductName : p.Comment)}), {p.IsAlcoholInUse}]"))}.");

            // The success popup appears even when no flag changed.
            viewManager.ShowOkPopup(UIResources.Message, successMessage);
        }
    }
}
