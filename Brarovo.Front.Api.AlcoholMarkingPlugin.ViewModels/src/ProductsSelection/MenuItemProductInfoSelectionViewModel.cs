/*
 * Runs product selection for menu item products, adding an optional title, a group filter and a
 * search text entered through a popup keyboard. SearchCommand puts a KeyboardViewModel in
 * PopupContent, seeded with the current search text. Its callback stores the entered text and
 * closes the popup. Saving returns every product, whatever its flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection
{
    public sealed class MenuItemProductInfoSelectionViewModel : BaseProductsSelectionViewModel<IMenuItemProductInfoSelectionViewModel, IMenuItemProductInfoViewModel>, IMenuItemProductInfoSelectionViewModel
    {
        public MenuItemProductInfoSelectionViewModel(IEnumerable<IMenuItemProductInfoViewModel> products, string title = null) : base(products)
        {
            // A null title keeps the default title set by the base class.
            if (title != null)
            {
                Title = title;
            }
            
            SearchCommand = new Command(SearchMethod);
            ResetSearchCommand = new Command(ResetSearchMethod);
            // Assigned through the property setter, so GroupFilter raises its change event even
            // during construction.
            GroupFilter = new GroupFilter();
        }
        
        public ICommand SearchCommand { get; }
        public ICommand ResetSearchCommand { get; }
        
        private string searchResult;
        public string SearchResult
        {
            get => searchResult;

            set
            {
                if (Equals(value, searchResult))
                {
                    return;
                }

                searchResult = value;
                RaisePropertyChanged(nameof(SearchResult));
            }
        }

        
        private GroupFilter groupFilter;
        public GroupFilter GroupFilter
        {
            get => groupFilter;

            set
            {
                if (Equals(value, groupFilter))
                {
                    return;
                }

                groupFilter = value;
                RaisePropertyChanged(nameof(GroupFilter));
            }
        }
        

        private void ResetSearchMethod() => SearchResult = null;

        /// <summary>
        /// A null result leaves the search text unchanged, and an empty string clears it to null.
        /// Either way the popup is closed.
        /// </summary>
        private void SearchMethod() =>
            PopupContent = new KeyboardViewModel(result =>
            {
                if (result != null)
                {
                    SearchResult = result == string.Empty ? null : result;
                }

                PopupContent = null;
            }, SearchResult);

        /// <summary>
        /// Returns a copy of all products, not only the flagged ones, unlike
        /// ProductsSelectionViewModel.
        /// </summary>
        protected override IReadOnlyList<IMenuItemProductInfoViewModel> GetResult() => Products.ToList();
    }
}
