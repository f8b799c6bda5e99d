/*
 * Mirrors five nullable sort flags onto the SortDescriptions of a bound ICollectionView. Each flag
 * maps to one item property: null drops that property from sorting, true sorts it descending and
 * false ascending. While a view is bound, changing a flag or a CollectionChanged from the view
 * reruns UpdateSorting, which walks the flags in a fixed order through ChangeSortDescription. That
 * work runs with the view's CollectionChanged handler detached and ends with a refresh; only
 * binding a new view applies the flags without both.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class ProductsSelectionViewSortingBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Every flag is a bool? with callback OnSortingChanged, and a null value means that
        /// property takes no part in sorting.
        /// </summary>
        public static readonly DependencyProperty IsCheckedArtCodeProperty =
            DependencyProperty.Register(
                nameof(IsCheckedArtCode),
                typeof(bool?),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        /// <summary>
        /// This is the only flag that defaults to false, so once a view is bound, items sort
        /// ascending by ProductName until another value is set.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProductNameProperty =
            DependencyProperty.Register(
                nameof(IsCheckedProductName),
                typeof(bool?),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(false, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedExpirationProperty =
            DependencyProperty.Register(
                nameof(IsCheckedExpiration),
                typeof(bool?),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedCommentProperty =
            DependencyProperty.Register(
                nameof(IsCheckedComment),
                typeof(bool?),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedVolumeProperty =
            DependencyProperty.Register(
                nameof(IsCheckedVolume),
                typeof(bool?),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        /// <summary>
        /// This is the view whose SortDescriptions are edited. Replacing it moves the
        /// CollectionChanged subscription from the old view to the new one.
        /// </summary>
        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register(
                nameof(CollectionView),
                typeof(ICollectionView),
                typeof(ProductsSelectionViewSortingBehavior),
                new PropertyMetadata(null, OnCollectionViewChanged));

        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProductsSelectionViewSortingBehavior) d).OnCollectionViewChanged(e.OldValue as ICollectionView,
                e.NewValue as ICollectionView);
        }

        /// <summary>
        /// If no view is bound yet, RefreshCollectionView returns at once, and the flags take
        /// effect when a view is bound.
        /// </summary>
        private static void OnSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProductsSelectionViewSortingBehavior) d).RefreshCollectionView();
        }

        #region DependencyProperties

        public bool? IsCheckedArtCode
        {
            get => (bool?) GetValue(IsCheckedArtCodeProperty);
            set => SetValue(IsCheckedArtCodeProperty, value);
        }

        public bool? IsCheckedProductName
        {
            get => (bool?)GetValue(IsCheckedProductNameProperty);
            set => SetValue(IsCheckedProductNameProperty, value);
        }

        public bool? IsCheckedExpiration
        {
            get => (bool?)GetValue(IsCheckedExpirationProperty);
            set => SetValue(IsCheckedExpirationProperty, value);
        }

        public bool? IsCheckedComment
        {
            get => (bool?)GetValue(IsCheckedCommentProperty);
            set => SetValue(IsCheckedCommentProperty, value);
        }

        public bool? IsCheckedVolume
        {
            get => (bool?)GetValue(IsCheckedVolumeProperty);
            set => SetValue(IsCheckedVolumeProperty, value);
        }

        public ICollectionView CollectionView
        {
            get => (ICollectionView) GetValue(CollectionViewProperty);
            set => SetValue(CollectionViewProperty, value);
        }

        #endregion

        private void RefreshCollectionView()
        {
            if( CollectionView == null )
                return;

            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        /// <summary>
        /// Sorting is applied before subscribing, so the sort edits made here cannot call back into
        /// CollectionViewChanged.
        /// </summary>
        private void OnCollectionViewChanged(ICollectionView oldValue, ICollectionView newValue)
        {
            if (oldValue != null) oldValue.CollectionChanged -= CollectionViewChanged;

            if (newValue != null) UpdateSorting();

            if (newValue != null) newValue.CollectionChanged += CollectionViewChanged;
        }

        /// <summary>
        /// The flags are reapplied whenever the view reports a change, so sorting is restated after
        /// items are added, removed or reset.
        /// </summary>
        private void CollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        /// <summary>
        /// Detaching the handler first keeps the sort edits and the Refresh, which raises
        /// CollectionChanged, from re-entering CollectionViewChanged in a loop. CollectionView must
        /// be non-null here.
        /// </summary>
        private void DoWithMuteCollectionChangedAndRefresh(System.Action action)
        {
            CollectionView.CollectionChanged -= CollectionViewChanged;
            action();
            CollectionView.Refresh();
            CollectionView.CollectionChanged += CollectionViewChanged;
        }

        /// <summary>
        /// Properties newly added in one pass enter SortDescriptions in this order. A flag switched
        /// on in a later pass is appended behind the existing keys, so it sorts with lower
        /// priority.
        /// </summary>
        private void UpdateSorting()
        {
            ChangeSortDescription("ArtCode", IsCheckedArtCode);
            ChangeSortDescription("ProductName", IsCheckedProductName);
            ChangeSortDescription("Expiration", IsCheckedExpiration);
            ChangeSortDescription("Comment", IsCheckedComment);
            ChangeSortDescription("Volume", IsCheckedVolume);
        }

        private void ChangeSortDescription(string propertyName, bool? sortDirection)
        {
            // Casting to SortDescription? lets FirstOrDefault yield null when no description names
            // the property; on the plain struct it would yield a default value that HasValue could
            // not detect. Only the first match is used.
            var current = CollectionView.SortDescriptions
                .Where(i => i.PropertyName == propertyName)
                .Cast<SortDescription?>()
                .FirstOrDefault();

            // Example: if ProductName is held Ascending and its flag becomes true, it is replaced
            // in place by Descending; a null flag removes it. If Volume has no description and its
            // flag becomes false, Volume ascending is added at the end.
            if( current.HasValue )
            {
                if( sortDirection.HasValue )
                {
                    ReplaceSortDescription(current.Value, propertyName, sortDirection.Value ? ListSortDirection.Descending : ListSortDirection.Ascending);
                }
                else
                {
                    CollectionView.SortDescriptions.Remove(current.Value);
                }
            }
            else if( sortDirection.HasValue )
            {
                CollectionView.SortDescriptions.Add(new SortDescription(propertyName, sortDirection.Value ? ListSortDirection.Descending : ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Removing and reinserting at the old index keeps the property's priority among the sort
        /// keys while its direction changes.
        /// </summary>
        private void ReplaceSortDescription(SortDescription sortDescription, string propertyName, ListSortDirection sorting)
        {
            var index = CollectionView.SortDescriptions.IndexOf(sortDescription);

            CollectionView.SortDescriptions.Remove(sortDescription);
            CollectionView.SortDescriptions.Insert(index, new SortDescription(propertyName, sorting));
        }
    }
}
