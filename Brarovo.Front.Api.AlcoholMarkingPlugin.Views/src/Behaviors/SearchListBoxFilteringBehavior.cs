/*
 * Filters a ListBox's bound ICollectionView by a search string and, for chooser view models,
 * selects the first item that passes. FilterFunc is registered with the bound GroupFilter, and the
 * view's Filter is set to GroupFilter.Filter whenever the view or the GroupFilter changes. A
 * replaced view has that filter taken off. A new SearchString refreshes the view so FilterFunc
 * runs again, reading the current string on each call, while SearchViewModel has no change
 * callback and is read only during that refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class SearchListBoxFilteringBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Both GroupFilter and CollectionView must be set before the filter reaches the view;
        /// whichever callback fires second completes the wiring.
        /// </summary>
        public static readonly DependencyProperty GroupFilterProperty =
            DependencyProperty.Register(
                nameof(GroupFilter),
                typeof(GroupFilter),
                typeof(SearchListBoxFilteringBehavior),
                new PropertyMetadata(null, OnGroupFilterChanged));

        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register(
                nameof(CollectionView),
                typeof(ICollectionView),
                typeof(SearchListBoxFilteringBehavior),
                new PropertyMetadata(null, OnCollectionViewChanged));

        public static readonly DependencyProperty SearchStringProperty =
            DependencyProperty.Register(
                nameof(SearchString),
                typeof(string),
                typeof(SearchListBoxFilteringBehavior),
                new PropertyMetadata(null, OnFilterChanged));

        public static readonly DependencyProperty SearchViewModelProperty =
            DependencyProperty.Register(
                nameof(SearchViewModel),
                typeof(ISearchViewModel),
                typeof(SearchListBoxFilteringBehavior));

        private static void OnGroupFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchListBoxFilteringBehavior) d).UpdateFilters();
        }

        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchListBoxFilteringBehavior) d).UpdateFilterResultAndCounters(e.OldValue as ICollectionView,
                e.NewValue as ICollectionView);
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchListBoxFilteringBehavior) d).RefreshCollectionView();
        }

        public GroupFilter GroupFilter
        {
            get => (GroupFilter) GetValue(GroupFilterProperty);
            set => SetValue(GroupFilterProperty, value);
        }

        public ICollectionView CollectionView
        {
            get => (ICollectionView) GetValue(CollectionViewProperty);
            set => SetValue(CollectionViewProperty, value);
        }

        public string SearchString
        {
            get => (string) GetValue(SearchStringProperty);
            set => SetValue(SearchStringProperty, value);
        }

        public ISearchViewModel SearchViewModel
        {
            get => (ISearchViewModel) GetValue(SearchViewModelProperty);
            set => SetValue(SearchViewModelProperty, value);
        }

        /// <summary>
        /// The view must be a ListCollectionView, because it is cast to one to read Count. When
        /// nothing is left after filtering, nothing is selected.
        /// </summary>
        private void RefreshCollectionView()
        {
            if (CollectionView == null)
                return;

            CollectionView.Refresh();
            if (((ListCollectionView) CollectionView).Count == 0)
                return;

            // если список выбора синхронизирован с результатами поиска
            if (SearchViewModel is IChooserViewModel chooserViewModel)
            {
                // Enumeration follows the view's filtered and sorted order, and a Count above zero
                // ensures MoveNext succeeds, so SelectCommand receives the first visible match.
                var firstItem = CollectionView.GetEnumerator();
                firstItem.MoveNext();
                var item = firstItem.Current;
                chooserViewModel.SelectCommand.Execute(item);
            }
        }

        /// <summary>
        /// Matching is a substring test with both sides lower-cased. A null or empty search passes
        /// every item, and so does any item of another type.
        /// </summary>
        private bool FilterFunc(object obj)
        {
            if (string.IsNullOrEmpty(SearchString))
                return true;

            if (obj is IChooserItemViewModel chooserItemViewModel)
                return chooserItemViewModel.Name.ToLower().Contains(SearchString.ToLower());

            // Comment is searched when it is non-empty, otherwise ProductName. Example: with
            // Comment "Gift box", ProductName "Red wine" and search "WINE", the result is false,
            // because only the comment is tested.
            if (obj is IMenuItemProductInfoViewModel menuItemProductInfoViewModel)
                return (string.IsNullOrEmpty(menuItemProductInfoViewModel.Comment)
                    ? menuItemProductInfoViewModel.ProductName
                    : menuItemProductInfoViewModel.Comment).ToLower().Contains(SearchString.ToLower());

            return true;
        }

        /// <summary>
        /// Unregisters FilterFunc from GroupFilter and takes GroupFilter.Filter out of the old
        /// view's Filter delegate. If that delegate was all the view held, Delegate.Remove returns
        /// null and the old view is left unfiltered. Without a GroupFilter nothing is done.
        /// </summary>
        private void ClearCollectionView(ICollectionView collectionView)
        {
            if (collectionView == null || GroupFilter == null)
                return;

            GroupFilter.RemoveFilter(FilterFunc);

            collectionView.Filter =
                (Predicate<object>) Delegate.Remove(collectionView.Filter, GroupFilter.Filter);
        }

        /// <summary>
        /// The old view is cleared first, while GroupFilter still refers to the filter it was
        /// given, and the new view then receives the same GroupFilter.Filter.
        /// </summary>
        private void UpdateFilterResultAndCounters(ICollectionView oldValue, ICollectionView newValue)
        {
            ClearCollectionView(oldValue);

            if (newValue == null || GroupFilter == null)
                return;

            GroupFilter.AddFilter(FilterFunc);

            newValue.Filter = GroupFilter.Filter;
        }

        private void UpdateFilters()
        {
            GroupFilter?.AddFilter(FilterFunc);

            if (CollectionView != null && GroupFilter != null)
                CollectionView.Filter = GroupFilter.Filter;
        }
    }
}
