/*
 * Sorts an ItemsControl through a collection view. Whenever the bound ItemsSource changes, and
 * again when the control loads, it takes the default view of the source and adds a sort on
 * DefaultSortingProperty in DefaultSortingDirection if that name is set. It then puts the view
 * into the control's ItemsSource. The view chosen on a source change is also written to
 * CollectionView so a binding can read it back. GetDefaultView returns one view per source object,
 * so every control showing that collection through its default view sees the same sort.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public sealed class CollectionViewBehavior : Behavior<ItemsControl>
    {
        #region Dependency Properties

        /// <summary>
        /// Input collection. It is typed as object so any enumerable can be bound, and each change
        /// runs OnItemsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                "ItemsSource",
                typeof(object),
                typeof(CollectionViewBehavior),
                new PropertyMetadata(OnItemsSourceChanged));

        /// <summary>
        /// Output only: it has no change callback, and the behavior writes the chosen view here for
        /// other bindings to read.
        /// </summary>
        public static readonly DependencyProperty CollectionViewProperty =
            DependencyProperty.Register(
                "CollectionView",
                typeof(ICollectionView),
                typeof(CollectionViewBehavior),
                new PropertyMetadata());

        /// <summary>
        /// Registered without a change callback, so setting it later does not re-sort. It is read
        /// only when ItemsSource changes or when the control loads.
        /// </summary>
        public static readonly DependencyProperty DefaultSortingPropertyProperty =
            DependencyProperty.Register(
                "DefaultSortingProperty",
                typeof(string),
                typeof(CollectionViewBehavior),
                new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty DefaultSortingDirectionProperty =
            DependencyProperty.Register(
                "DefaultSortingDirection",
                typeof(ListSortDirection),
                typeof(CollectionViewBehavior),
                new PropertyMetadata(ListSortDirection.Ascending));

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((CollectionViewBehavior)d).OnItemsSourceChanged();

        #endregion

        #region Properties

        /// <summary>
        /// Источник данных
        /// </summary>
        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);

            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Представление
        /// </summary>
        public ICollectionView CollectionView
        {
            get => (ICollectionView)GetValue(CollectionViewProperty);
            set => SetValue(CollectionViewProperty, value);
        }

        /// <summary>
        /// Направление сортировки
        /// </summary>
        public ListSortDirection DefaultSortingDirection
        {
            get { return (ListSortDirection)GetValue(DefaultSortingDirectionProperty); }
            set { SetValue(DefaultSortingDirectionProperty, value); }
        }

        /// <summary>
        /// Свойство, по которому осуществляется сортировка
        /// </summary>
        public string DefaultSortingProperty
        {
            get { return (string)GetValue(DefaultSortingPropertyProperty); }
            set { SetValue(DefaultSortingPropertyProperty, value); }
        }

        #endregion

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            // Applies a source that was bound before attachment, because its change callback ran
            // while AssociatedObject was still null and so did not touch the control.
            OnItemsSourceChanged();

            AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                // Reads the control's own ItemsSource rather than the behavior's, so a source set
                // directly on the control is sorted as well.
                var collectionView = CollectionViewSource.GetDefaultView((AssociatedObject as ItemsControl).ItemsSource);
                if (collectionView == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(DefaultSortingProperty))
                {
                    collectionView.SortDescriptions.Add(new SortDescription(DefaultSortingProperty, DefaultSortingDirection));
                }

                //переконфигурируем ItemsSource для нашего behaviorу
                AssociatedObject.ItemsSource = collectionView;
                //обновим представление, что бы вступила в действие сортировка
                collectionView.Refresh();
            }
        }

        protected override void OnDetaching()
        {
            // Unhooks Loaded so the detached behavior no longer touches the control. The control
            // keeps the view as its ItemsSource.
            AssociatedObject.Loaded -= OnLoaded;
            base.OnDetaching();
        }
        #endregion

        #region Methods

        private void OnItemsSourceChanged()
        {
            // A null source clears CollectionView instead of asking for a view of null.
            CollectionView = ItemsSource == null ? null : CollectionViewSource.GetDefaultView(ItemsSource);

            // Before attachment only CollectionView is updated. The control itself is handled
            // later by OnAttached.
            if (AssociatedObject != null)
            {
                if (!string.IsNullOrEmpty(DefaultSortingProperty))
                {
                    CollectionView?.SortDescriptions.Add(new SortDescription(DefaultSortingProperty, DefaultSortingDirection));
                }

                AssociatedObject.ItemsSource = CollectionView;
            }
        }
        #endregion
    }
}
