/*
 * Lets an operator review menu item product infos in a selection window, stores the chosen in-use
 * flags and logs which ones changed. Subclasses inherit this helper and three lazily resolved
 * services: a logger, a window shower and the keg, tap and amount database operations. The
 * database update comes before the success popup and the change log.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    public class BaseSettingsAndOperations
    {
        #region Public and internal methods

        /// <summary>
        /// The window is given view models built from the entities, and the entities' IsUse values
        /// are later compared with the view models it returns.
        /// </summary>
        protected void UpdateMenuItemProductInfos(
            IViewManager viewManager,
            IList<IMenuItemProductInfoEntityItem> products,
            string successMessage,
            string title = null)
        {
            var productsSelectionViewModel = new MenuItemProductInfoSelectionViewModel(products.Select(p => p.ToViewModel()).ToList(), title);
            windowsShower.Value.Show(productsSelectionViewModel);
            // Result is read right after Show returns.
            var productsSelected = productsSelectionViewModel.Result;
            // A null Result ends the method with nothing saved, no popup and no log.
            if (productsSelected == null)
            {
                return;
            }

            //Сохраняем признак использования для выбранных продуктов
            kegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfosIsUse(
                productsSelected.Select(p => (p.Id, p.IsAlcoholInUse)).ToList());
            
            viewManager.ShowOkPopup(UIResources.Message, successMessage);
            
            var changedProducts = new List<IMenuItemProductInfoViewModel>();
            foreach (var oldProduct in products)
            {
                // Single throws if the returned list has no entry, or more than one, with this Id.
                // The selection must therefore hold exactly one view model per original product.
                var selectedProduct = productsSelected.Single(p => p.Id == oldProduct.Id);
                // Only products whose flag differs from the entity's IsUse are logged. For
                // example, three products with one flag toggled give a single entry.
                if (selectedProduct.IsAlcoholInUse != oldProduct.IsUse)
                {
                    changedProducts.Add(selectedProduct);
                }
            }
            // Each entry reads [Id(label), flag], where the label is the Comment, or the
            // ProductName when Comment is null or empty.
            log.Value.Info($"Nomenclature updated successful. New IsUse states: " +
                           $"{string.Join(", ", changedProducts.Select(p => $"[{p.Id}({(string.IsNullOrEmpty(p.Comment) ? p.ProductName : p.Comment)}), {p.IsAlcoholInUse}]"))}.");
        }
        
        #endregion

        #region Private and internal methods

        /// <summary>
        /// Each Lazy resolves its service from the container on first Value access, not at
        /// construction.
        /// </summary>
        protected readonly Lazy<ILogAlcoholMarkingPlugin>  log = new Lazy<ILogAlcoholMarkingPlugin>(ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>);
        
        protected readonly Lazy<IWindowsShower>  windowsShower = new Lazy<IWindowsShower>(ContainerService.Instance.Resolve<IWindowsShower>);
        
        protected readonly Lazy<IKegTapAndAmountDbOperations>  kegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>);

        #endregion
    }
}
