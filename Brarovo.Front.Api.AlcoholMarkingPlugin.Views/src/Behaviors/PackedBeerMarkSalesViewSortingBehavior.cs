/*
 * Keeps the sort order of a bound collection view in step with three tri-state toggles for product
 * name, sale date/time and send state. A true toggle sorts that property descending, false sorts
 * it ascending, and null removes its sort. Changing any toggle, or the view raising
 * CollectionChanged, re-applies all three and refreshes the view. The handler is detached during
 * that work so the refresh does not call back into it. Assigning a new view moves the subscription
 * from the old view to the new one and applies sorting once.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class PackedBeerMarkSalesViewSortingBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Null default, so product name adds no sort until a toggle value arrives.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProductNameProperty =
            DependencyProperty.Register("IsCheckedProductName", typeof (bool?), typeof (PackedBeerMarkSalesViewSortingBehavior),
                                        new PropertyMetadata(null, OnSortingChanged));

        /// <summary>
        /// Defaults to true, which gives a descending sale date/time sort. A default raises no
        /// change callback, so it takes effect when a view is assigned and UpdateSorting reads it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedSaleDateTimeProperty =
            DependencyProperty.Register("IsCheckedSaleDateTime", typeof(bool?), typeof(PackedBeerMarkSalesViewSortingBehavior),
                                        new PropertyMetadata(true, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedEgaisSendStateProperty =
            DependencyProperty.Register("IsCheckedEgaisSendState", typeof (bool?), typeof (PackedBeerMarkSalesViewSortingBehavior),
                                        new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register("CollectionView", typeof(ICollectionView), typeof(PackedBeerMarkSalesViewSortingBehavior),
                                        new PropertyMetadata(null, OnCollectionViewChanged));

        /// <summary>
        /// Static property callbacks can only reach the instance through d, so each one casts and
        /// forwards.
        /// </summary>
        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var semiFinishedBeerSaleBehavior = (PackedBeerMarkSalesViewSortingBehavior)d;
            semiFinishedBeerSaleBehavior.OnCollectionViewChanged(e.OldValue as ICollectionView, e.NewValue as ICollectionView);
        }

        private static void OnSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var semiFinishedBeerSaleBehavior = (PackedBeerMarkSalesViewSortingBehavior)d;
            semiFinishedBeerSaleBehavior.RefreshCollectionView();
        }

        public bool? IsCheckedProductName
        {
            get { return (bool?)GetValue(IsCheckedProductNameProperty); }
            set { SetValue(IsCheckedProductNameProperty, value); }
        }

        public bool? IsCheckedSaleDateTime
        {
            get { return (bool?)GetValue(IsCheckedSaleDateTimeProperty); }
            set { SetValue(IsCheckedSaleDateTimeProperty, value); }
        }

        public bool? IsCheckedEgaisSendState
        {
            get { return (bool?)GetValue(IsCheckedEgaisSendStateProperty); }
            set { SetValue(IsCheckedEgaisSendStateProperty, value); }
        }

        public ICollectionView CollectionView
        {
            get { return (ICollectionView)GetValue(CollectionViewProperty); }
            set { SetValue(CollectionViewProperty, value); }
        }

        /// <summary>
        /// With no view bound, the toggle change is simply kept; OnCollectionViewChanged applies it
        /// later.
        /// </summary>
        private void RefreshCollectionView()
        {
            if (CollectionView == null) return;

            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        private void OnCollectionViewChanged(ICollectionView oldValue, ICollectionView newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= CollectionViewChanged;

            // Reads CollectionView, which already holds the new value here, so it runs only when
            // a new value is present.
            if (newValue != null)
                UpdateSorting();

            if (newValue != null)
                newValue.CollectionChanged += CollectionViewChanged;
        }

        /// <summary>
        /// Re-applies sorting after the view reports a change such as added items. Existing
        /// descriptions are replaced in place, so their order of precedence is kept.
        /// </summary>
        private void CollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        /// <summary>
        /// Refresh itself raises CollectionChanged, so the handler is detached around action and
        /// Refresh and reattached afterwards; otherwise each refresh would re-enter this method.
        /// The caller must ensure CollectionView is not null.
        /// </summary>
        private void DoWithMuteCollectionChangedAndRefresh(Action action)
        {
            CollectionView.CollectionChanged -= CollectionViewChanged;
            action();
            CollectionView.Refresh();
            CollectionView.CollectionChanged += CollectionViewChanged;
        }

        /// <summary>
        /// Description order sets precedence. New ones are appended in call order, while existing
        /// ones keep their slot. Example: with only SaleDateTime active, setting product name to
        /// true appends ProductName after it, so items sort by date first and by name within equal
        /// dates.
        /// </summary>
        private void UpdateSorting()
        {
            ChangeSortDescription("ProductName", IsCheckedProductName);
            ChangeSortDescription("SaleDateTime", IsCheckedSaleDateTime);
            ChangeSortDescription("EgaisSendState", IsCheckedEgaisSendState);
        }

        /// <summary>
        /// Four cases. If the description exists and the direction has a value, its direction is
        /// swapped in place. If it exists and the direction is null, it is removed. If it is absent
        /// and the direction has a value, it is appended. If it is absent and the direction is
        /// null, nothing happens.
        /// </summary>
        private void ChangeSortDescription(string propertyName, bool? sortDirection)
        {
            // Casting to nullable makes FirstOrDefault return null on no match rather than a
            // default struct with a null property name.
            var sortDescription = CollectionView.SortDescriptions.Where(i => i.PropertyName == propertyName).Cast<SortDescription?>().FirstOrDefault();
            if (sortDescription.HasValue)
            {
                if (sortDirection != null)
                    ReplaceSortDescription(sortDescription.Value, propertyName, sortDirection.Value ? ListSortDirection.Descending : ListSortDirection.Ascending);
                else
                    CollectionView.SortDescriptions.Remove(sortDescription.Value);
            }
            else if (sortDirection != null)
            {
                CollectionView.SortDescriptions.Add(
                    new SortDescription(propertyName, sortDirection.Value ? ListSortDirection.Descending : ListSortDirection.Ascending)
                );
            }
        }

        /// <summary>
        /// The entry is removed and a new one is inserted at the same index, which keeps its
        /// precedence. Example: in [A, B, C], B at index 1 is removed, giving [A, C], and the new B
        /// is inserted at 1, giving [A, B', C].
        /// </summary>
        private void ReplaceSortDescription(SortDescription sortDescription, string propertyName, ListSortDirection sorting)
        {
            var index = CollectionView.SortDescriptions.IndexOf(sortDescription);

            CollectionView.SortDescriptions.Remove(sortDescription);
            CollectionView.SortDescriptions.Insert(index, new SortDescription(propertyName, sorting));
        }
    }
}
