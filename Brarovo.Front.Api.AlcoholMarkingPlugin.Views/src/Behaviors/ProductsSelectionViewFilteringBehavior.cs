/*
 * Filters the items of a product-selection grid by alcohol use and by kind (product or dish),
 * together with a shared GroupFilter. FilterFunc is registered with the GroupFilter, and the
 * view's Filter is set to GroupFilter.Filter, so the GroupFilter decides how this predicate
 * combines with others. Toggle changes only refresh the view, because FilterFunc reads the current
 * toggle values on every call. Replacing the view unregisters FilterFunc and unhooks the old view.
 * A GroupFilter change re-registers it and reassigns the view's filter.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class ProductsSelectionViewFilteringBehavior : Behavior<UniformGrid>
    {
        public static readonly DependencyProperty GroupFilterProperty =
            DependencyProperty.Register("GroupFilter", typeof(GroupFilter), typeof(ProductsSelectionViewFilteringBehavior),
                                        new PropertyMetadata(null, OnGroupFilterChanged));

        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register("CollectionView", typeof(ICollectionView), typeof(ProductsSelectionViewFilteringBehavior),
                                        new PropertyMetadata(null, OnCollectionViewChanged));

        /// <summary>
        /// Null means alcohol use is not checked; true or false keeps only items with that exact
        /// value.
        /// </summary>
        public static readonly DependencyProperty IsCheckedAlcoholInUseProperty =
            DependencyProperty.Register("IsCheckedAlcoholInUse", typeof(bool?), typeof(ProductsSelectionViewFilteringBehavior),
                                        new PropertyMetadata(null, OnFilterChanged));

        /// <summary>
        /// Dishes and products both default to true, so every kind passes until one is turned off.
        /// </summary>
        public static readonly DependencyProperty IsCheckedDishesProperty =
            DependencyProperty.Register("IsCheckedDishes", typeof(bool), typeof(ProductsSelectionViewFilteringBehavior),
                                        new PropertyMetadata(true, OnFilterChanged));

        public static readonly DependencyProperty IsCheckedProductsProperty =
            DependencyProperty.Register("IsCheckedProducts", typeof(bool), typeof(ProductsSelectionViewFilteringBehavior),
                                        new PropertyMetadata(true, OnFilterChanged));

        private static void OnGroupFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ProductsSelectionViewFilteringBehavior)d;
            behavior.UpdateFilters();
        }

        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ProductsSelectionViewFilteringBehavior)d;
            behavior.UpdateFilterResultAndCounters(e.OldValue as ICollectionView, e.NewValue as ICollectionView);
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ProductsSelectionViewFilteringBehavior)d;
            behavior.RefreshCollectionView();
        }
      
        public GroupFilter GroupFilter
        {
            get { return (GroupFilter)GetValue(GroupFilterProperty); }
            set { SetValue(GroupFilterProperty, value); }
        }

        public ICollectionView CollectionView
        {
            get { return (ICollectionView)GetValue(CollectionViewProperty); }
            set { SetValue(CollectionViewProperty, value); }
        }

        public bool? IsCheckedAlcoholInUse
        {
            get { return (bool?)GetValue(IsCheckedAlcoholInUseProperty); }
            set { SetValue(IsCheckedAlcoholInUseProperty, value); }
        }

        public bool IsCheckedDishes
        {
            get { return (bool)GetValue(IsCheckedDishesProperty); }
            set { SetValue(IsCheckedDishesProperty, value); }
        }

        public bool IsCheckedProducts
        {
            get { return (bool)GetValue(IsCheckedProductsProperty); }
            set { SetValue(IsCheckedProductsProperty, value); }
        }

        /// <summary>
        /// Refresh re-runs the filter predicate over every item; this does nothing until a view is
        /// bound.
        /// </summary>
        private void RefreshCollectionView()
        {
            if (CollectionView == null) return;
            CollectionView.Refresh();
        }

        /// <summary>
        /// Every item must be an IMenuItemProductInfoViewModel, or the cast throws. Example: with
        /// alcohol set to false, dishes on and products off, a non-alcohol dish passes, a
        /// non-alcohol product fails and an alcohol dish fails.
        /// </summary>
        private bool FilterFunc(object obj)
        {
            var dishOrProductRawMaterial = (IMenuItemProductInfoViewModel)obj;
            
            // The first group passes when no alcohol value is chosen or the item matches it; the
            // second passes products only when products are checked and non-products only when
            // dishes are checked.
            if ((!IsCheckedAlcoholInUse.HasValue || dishOrProductRawMaterial.IsAlcoholInUse == IsCheckedAlcoholInUse.GetValueOrDefault() && IsCheckedAlcoholInUse.HasValue)
                && (dishOrProductRawMaterial.IsProduct && IsCheckedProducts || !dishOrProductRawMaterial.IsProduct && IsCheckedDishes))
                return true;

            return false;
        }

        /// <summary>
        /// Uses the GroupFilter current at call time for both removals.
        /// </summary>
        private void ClearCollectionView(ICollectionView collectionView)
        {
            if (collectionView == null) return;

            GroupFilter.RemoveFilter(FilterFunc);
            // Filter is a property, so this reads the delegate, removes GroupFilter.Filter from it
            // and writes the result back, leaving null when that was its only target.
            collectionView.Filter -= GroupFilter.Filter;
        }

        /// <summary>
        /// The old view is unhooked first. The new one is wired only when both it and a GroupFilter
        /// exist; if the GroupFilter arrives later, UpdateFilters does the wiring, so either
        /// binding order ends wired.
        /// </summary>
        private void UpdateFilterResultAndCounters(ICollectionView oldValue, ICollectionView newValue)
        {
            ClearCollectionView(oldValue);

            if (newValue == null || GroupFilter == null)
                return;

            GroupFilter.AddFilter(FilterFunc);
            newValue.Filter = GroupFilter.Filter;
        }
        
        /// <summary>
        /// Runs on every GroupFilter change and registers FilterFunc with the current GroupFilter.
        /// It assigns the view's filter only once both the view and the GroupFilter are present.
        /// </summary>
        private void UpdateFilters()
        {
            if (GroupFilter != null)
                GroupFilter.AddFilter(FilterFunc);

            if (CollectionView != null && GroupFilter != null)
                CollectionView.Filter = GroupFilter.Filter;
        }
    }
}
