/*
 * Keeps the sort order of a bound collection view in step with six nullable flags, one per column:
 * null leaves the column unsorted, false sorts it ascending and true sorts it descending. Changing
 * any flag, assigning a new CollectionView, or any change to the view's contents reapplies all six
 * flags to the view's SortDescriptions. While it does this and refreshes, its own
 * CollectionChanged handler is unsubscribed so the refresh does not feed back into it. The ListBox
 * it attaches to is never used; only CollectionView is.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class CommonMarkSalesViewSortingBehavior : Behavior<ListBox>
    {
        #region Dependency Properties

        /// <summary>
        /// Starts null, so GTIN stays unsorted until the flag is set.
        /// </summary>
        public static readonly DependencyProperty IsCheckedGtinProperty =
            DependencyProperty.Register(
                "IsCheckedGtin",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        /// <summary>
        /// Defaults to false, so an assigned view gets an ascending sort by ProductName unless the
        /// binding supplies another value.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProductNameProperty =
            DependencyProperty.Register(
                "IsCheckedProductName",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(false, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedAmountProperty =
            DependencyProperty.Register(
                "IsCheckedAmount",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedSaleDateTimeProperty =
            DependencyProperty.Register(
                "IsCheckedSaleDateTime",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedDocumentStateProperty =
            DependencyProperty.Register(
                "IsCheckedDocumentState",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        public static readonly DependencyProperty IsCheckedDocumentRequestDateTimeProperty =
            DependencyProperty.Register(
                "IsCheckedDocumentRequestDateTime",
                typeof(bool?),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnSortingChanged));

        /// <summary>
        /// The view being sorted. Its change callback moves the CollectionChanged subscription from
        /// the old view to the new one.
        /// </summary>
        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register(
                "CollectionView",
                typeof(ICollectionView),
                typeof(CommonMarkSalesViewSortingBehavior),
                new PropertyMetadata(null, OnCollectionViewChanged));

        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((CommonMarkSalesViewSortingBehavior)d).OnCollectionViewChanged(e.OldValue as ICollectionView, e.NewValue as ICollectionView);

        /// <summary>
        /// Every flag shares this callback, so changing one flag reapplies all six, not just its
        /// own column.
        /// </summary>
        private static void OnSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((CommonMarkSalesViewSortingBehavior)d).RefreshCollectionView();

        #endregion

        #region Properties

        /// <summary>
        /// Сортировка по столбцу GTIN
        /// </summary>
        public bool? IsCheckedGtin
        {
            get => (bool?)GetValue(IsCheckedGtinProperty);
            set => SetValue(IsCheckedGtinProperty, value);
        }

        /// <summary>
        /// Сортировка по столбцу название продукта
        /// </summary>
        public bool? IsCheckedProductName
        {
            get => (bool?)GetValue(IsCheckedProductNameProperty);
            set => SetValue(IsCheckedProductNameProperty, value);
        }

        /// <summary>
        /// Сортировка по столбцу количество
        /// </summary>
        public bool? IsCheckedAmount
        {
            get => (bool?)GetValue(IsCheckedAmountProperty);
            set => SetValue(IsCheckedAmountProperty, value);
        }

        /// <summary>
        /// Сортировка по столбцу дата/время продажи
        /// </summary>
        public bool? IsCheckedSaleDateTime
        {
            get => (bool?)GetValue(IsCheckedSaleDateTimeProperty);
            set => SetValue(IsCheckedSaleDateTimeProperty, value);
        }

        /// <summary>
        /// Сортировка по столбцу состояние документа
        /// </summary>
        public bool? IsCheckedDocumentState
        {
            get => (bool?)GetValue(IsCheckedDocumentStateProperty);
            set => SetValue(IsCheckedDocumentStateProperty, value);
        }

        /// <summary>
        /// Сортировка по столбцу дата/время отправки запроса
        /// </summary>
        public bool? IsCheckedDocumentRequestDateTime
        {
            get => (bool?)GetValue(IsCheckedDocumentRequestDateTimeProperty);
            set => SetValue(IsCheckedDocumentRequestDateTimeProperty, value);
        }

        /// <summary>
        /// Объект сбора всех данных из источника
        /// </summary>
        public ICollectionView CollectionView
        {
            get
            {
                return (ICollectionView)GetValue(CollectionViewProperty);
            }

            set
            {
                SetValue(CollectionViewProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Обноывление CollectionView
        /// </summary>
        private void RefreshCollectionView()
        {
            // Flags may be bound before the view arrives. With no view there is nothing to sort,
            // and DoWithMuteCollectionChangedAndRefresh needs a non-null view.
            if (CollectionView == null)
            {
                return;
            }

            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        private void OnCollectionViewChanged(ICollectionView oldValue, ICollectionView newValue)
        {
            if (oldValue != null)
            {
                // Detaches from the old view first, so later changes to it no longer re-sort
                // through this behavior.
                oldValue.CollectionChanged -= CollectionViewChanged;
            }

            // CollectionView already holds the new value here. The flags are applied to the new
            // view before it is watched, so changes made by this call do not reach
            // CollectionViewChanged.
            UpdateSorting();

            if (newValue != null)
            {
                newValue.CollectionChanged += CollectionViewChanged;
            }
        }

        private void CollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reacts to any change in the view's contents by reapplying the flags and refreshing.
            DoWithMuteCollectionChangedAndRefresh(UpdateSorting);
        }

        private void DoWithMuteCollectionChangedAndRefresh(System.Action action)
        {
            // Refresh raises the view's CollectionChanged, so the handler is removed first;
            // otherwise CollectionViewChanged would call this method again without end. Requires a
            // non-null CollectionView, which both callers ensure.
            CollectionView.CollectionChanged -= CollectionViewChanged;
            action.Invoke();
            CollectionView.Refresh();
            CollectionView.CollectionChanged += CollectionViewChanged;
        }

        private void UpdateSorting()
        {
            if (CollectionView == null)
            {
                return;
            }

            // Columns are checked in this fixed order, but an existing description keeps its
            // position and a new one is appended. Sort priority therefore follows the order in
            // which columns were switched on. Example: ProductName ascending sits at index 0.
            // Setting IsCheckedAmount to true appends Amount descending at index 1, so names stay
            // the primary key. Then setting IsCheckedProductName to null removes index 0, and
            // Amount becomes primary.
            ChangeSortDescription("Gtin", IsCheckedGtin);
            ChangeSortDescription("ProductName", IsCheckedProductName);
            ChangeSortDescription("Amount", IsCheckedAmount);
            ChangeSortDescription("SaleDateTime", IsCheckedSaleDateTime);
            ChangeSortDescription("DocumentState", IsCheckedDocumentState);
            ChangeSortDescription("DocumentRequestDateTime", IsCheckedDocumentRequestDateTime);
        }

        private void ChangeSortDescription(string propertyName, bool? sortDirection)
        {
            // The cast to the nullable type makes FirstOrDefault yield null when no description
            // uses this property, rather than a default SortDescription. Only the first match is
            // taken.
            var enabledSortDescription = CollectionView.SortDescriptions.Where(i => i.PropertyName == propertyName).Cast<SortDescription?>().FirstOrDefault();

            // Not yet sorted by this column: append it if the flag has a value, or leave the
            // column unsorted for null.
            if (enabledSortDescription.HasValue == false)
            {
                if (sortDirection.HasValue)
                {
                    CollectionView.SortDescriptions.Add(new SortDescription(propertyName, sortDirection.Value == true ? ListSortDirection.Descending : ListSortDirection.Ascending));
                }
            }
            else
            {
                // Already sorted by this column: a value replaces the direction in place, and null
                // removes the column from the sort.
                if (sortDirection.HasValue)
                {
                    ReplaceSortDescription(enabledSortDescription.Value, propertyName, sortDirection.Value == true ? ListSortDirection.Descending : ListSortDirection.Ascending);
                }
                else
                {
                    CollectionView.SortDescriptions.Remove(enabledSortDescription.Value);
                }
            }
        }

        private void ReplaceSortDescription(SortDescription sortDescription, string propertyName, ListSortDirection sorting)
        {
            // Reinserting at the old index means that changing direction does not change the
            // column's priority among the sort keys.
            var index = CollectionView.SortDescriptions.IndexOf(sortDescription);
            CollectionView.SortDescriptions.Remove(sortDescription);
            CollectionView.SortDescriptions.Insert(index, new SortDescription(propertyName, sorting));
        }

        #endregion
    }
}
