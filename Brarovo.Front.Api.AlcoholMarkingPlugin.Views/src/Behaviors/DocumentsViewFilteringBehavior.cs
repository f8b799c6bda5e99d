/*
 * Filters a WPF ICollectionView of document view models by document status and publishes the
 * filtered items along with per-status counts. Five boolean dependency properties act as the
 * status toggles. Assigning CollectionView installs FilterFunc as the view's filter and subscribes
 * to its CollectionChanged event, after detaching both from the previous view. Toggling a status
 * only refreshes the view. FilterResult and the counters are rebuilt whenever the view raises
 * CollectionChanged. The ResponseMoreOneHour status is treated as CheckNotOk in both the filter
 * and the counters.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;

    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

    /// <summary>
    /// Поведение для фильтрации данных вкладки документов.
    /// </summary>
    public sealed class DocumentsViewFilteringBehavior : Behavior<UniformGrid>
    {
        /// <summary> Коллекция для вывода. </summary>
        public static readonly DependencyProperty CollectionViewProperty = DependencyProperty.Register(
            nameof(CollectionView),
            typeof(ICollectionView),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(null, OnCollectionViewChanged));

        /// <summary> Включен ли фильтр: Новые. </summary>
        public static readonly DependencyProperty IsCheckedNewProperty = DependencyProperty.Register(
            nameof(IsCheckedNew),
            typeof(bool),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(true, OnFilterChanged));

        /// <summary> Включен ли фильтр: Создано успешно. </summary>
        public static readonly DependencyProperty IsCheckedCreatedSuccessfulProperty = DependencyProperty.Register(
            nameof(IsCheckedCreatedSuccessful),
            typeof(bool),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(true, OnFilterChanged));

        /// <summary> Включен ли фильтр: Создано с ошибками. </summary>
        public static readonly DependencyProperty IsCheckedCreatedUnsuccessfulProperty = DependencyProperty.Register(
            nameof(IsCheckedCreatedUnsuccessful),
            typeof(bool),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(true, OnFilterChanged));

        /// <summary> Включен ли фильтр: Проверка не пройдена. </summary>
        public static readonly DependencyProperty IsCheckedCheckNotOkProperty = DependencyProperty.Register(
            nameof(IsCheckedCheckNotOk),
            typeof(bool),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(true, OnFilterChanged));

        /// <summary> Включен ли фильтр: Проверка пройдена. </summary>
        public static readonly DependencyProperty IsCheckedCheckOkProperty = DependencyProperty.Register(
            nameof(IsCheckedCheckOk),
            typeof(bool),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(true, OnFilterChanged));

        /// <summary> Количество отфильтрованных значений: Новые. </summary>
        public static readonly DependencyPropertyKey NewCountPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(NewCount),
            typeof(int),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(0));

        /// <summary> Количество отфильтрованных значений: Новые. </summary>
        public static readonly DependencyProperty NewCountProperty = NewCountPropertyKey.DependencyProperty;

        /// <summary> Количество отфильтрованных значений: Создано успешно. </summary>
        public static readonly DependencyPropertyKey CreatedSuccessfulCountPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(CreatedSuccessfulCount),
                typeof(int),
                typeof(DocumentsViewFilteringBehavior),
                new PropertyMetadata(0));

        /// <summary> Количество отфильтрованных значений: Создано успешно. </summary>
        public static readonly DependencyProperty CreatedSuccessfulCountProperty =
            CreatedSuccessfulCountPropertyKey.DependencyProperty;

        /// <summary> Количество отфильтрованных значений: Создано с ошибками. </summary>
        public static readonly DependencyPropertyKey CreatedUnsuccessfulCountPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(CreatedUnsuccessfulCount),
                typeof(int),
                typeof(DocumentsViewFilteringBehavior),
                new PropertyMetadata(0));

        /// <summary> Количество отфильтрованных значений: Создано с ошибками. </summary>
        public static readonly DependencyProperty CreatedUnsuccessfulCountProperty =
            CreatedUnsuccessfulCountPropertyKey.DependencyProperty;

        /// <summary> Количество отфильтрованных значений: Проверка не пройдена. </summary>
        public static readonly DependencyPropertyKey CheckNotOkCountPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CheckNotOkCount),
            typeof(int),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(0));

        /// <summary> Количество отфильтрованных значений: Проверка не пройдена. </summary>
        public static readonly DependencyProperty CheckNotOkCountProperty = CheckNotOkCountPropertyKey.DependencyProperty;

        /// <summary> Количество отфильтрованных значений: Проверка пройдена. </summary>
        public static readonly DependencyPropertyKey CheckOkCountPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CheckOkCount),
            typeof(int),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata(0));

        /// <summary> Количество отфильтрованных значений: Проверка пройдена. </summary>
        public static readonly DependencyProperty CheckOkCountProperty = CheckOkCountPropertyKey.DependencyProperty;

        /// <summary> Результат фильтрации. </summary>
        public static readonly DependencyPropertyKey FilterResultPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(FilterResult),
            typeof(IReadOnlyList<IDocumentViewModel>),
            typeof(DocumentsViewFilteringBehavior),
            new PropertyMetadata());

        /// <summary> Результат фильтрации. </summary>
        public static readonly DependencyProperty FilterResultProperty = FilterResultPropertyKey.DependencyProperty;

        /// <summary>
        /// Получить или установить коллекцию для вывода.
        /// </summary>
        public ICollectionView CollectionView
        {
            // Returns whatever view is bound. Setting a new value runs OnCollectionViewChanged,
            // which moves the filter and the event subscription from the old view to the new one.
            get => (ICollectionView)GetValue(CollectionViewProperty);
            set => SetValue(CollectionViewProperty, value);
        }

        /// <summary>
        /// Получить или установить включен ли фильтр: Новые.
        /// </summary>
        public bool IsCheckedNew
        {
            // All five toggles default to true, so every status passes the filter until one of
            // them is cleared.
            get => (bool)GetValue(IsCheckedNewProperty);
            set => SetValue(IsCheckedNewProperty, value);
        }

        /// <summary>
        /// Получить или установить включен ли фильтр: Создано успешно.
        /// </summary>
        public bool IsCheckedCreatedSuccessful
        {
            get => (bool)GetValue(IsCheckedCreatedSuccessfulProperty);
            set => SetValue(IsCheckedCreatedSuccessfulProperty, value);
        }

        /// <summary>
        /// Получить или установить включен ли фильтр: Создано с ошибками.
        /// </summary>
        public bool IsCheckedCreatedUnsuccessful
        {
            get => (bool)GetValue(IsCheckedCreatedUnsuccessfulProperty);
            set => SetValue(IsCheckedCreatedUnsuccessfulProperty, value);
        }

        /// <summary>
        /// Получить или установить включен ли фильтр: Проверка не пройдена.
        /// </summary>
        public bool IsCheckedCheckNotOk
        {
            // This toggle also decides whether documents in ResponseMoreOneHour status are shown,
            // because FilterFunc maps that status here.
            get => (bool)GetValue(IsCheckedCheckNotOkProperty);
            set => SetValue(IsCheckedCheckNotOkProperty, value);
        }

        /// <summary>
        /// Получить или установить включен ли фильтр: Проверка пройдена.
        /// </summary>
        public bool IsCheckedCheckOk
        {
            get => (bool)GetValue(IsCheckedCheckOkProperty);
            set => SetValue(IsCheckedCheckOkProperty, value);
        }

        /// <summary>
        /// Получить количество отфильтрованных значений: Новые.
        /// </summary>
        public int NewCount
        {
            // Counts are taken from the unfiltered source collection, so clearing a toggle does
            // not change them. They are recomputed only by UpdateFilterCounters.
            get => (int)GetValue(NewCountProperty);
            // The setter writes through the read-only key, so only this class can change the value
            // and bindings can only read it.
            private set => SetValue(NewCountPropertyKey, value);
        }

        /// <summary>
        /// Получить количество отфильтрованных значений: Создано успешно.
        /// </summary>
        public int CreatedSuccessfulCount
        {
            get => (int)GetValue(CreatedSuccessfulCountProperty);
            private set => SetValue(CreatedSuccessfulCountPropertyKey, value);
        }

        /// <summary>
        /// Получить количество отфильтрованных значений: Создано с ошибками.
        /// </summary>
        public int CreatedUnsuccessfulCount
        {
            get => (int)GetValue(CreatedUnsuccessfulCountProperty);
            private set => SetValue(CreatedUnsuccessfulCountPropertyKey, value);
        }

        /// <summary>
        /// Получить количество отфильтрованных значений: Проверка не пройдена.
        /// </summary>
        public int CheckNotOkCount
        {
            // Includes ResponseMoreOneHour documents as well as CheckNotOk ones; one document of
            // each status gives a count of 2.
            get => (int)GetValue(CheckNotOkCountProperty);
            private set => SetValue(CheckNotOkCountPropertyKey, value);
        }

        /// <summary>
        /// Получить количество отфильтрованных значений: Проверка пройдена.
        /// </summary>
        public int CheckOkCount
        {
            get => (int)GetValue(CheckOkCountProperty);
            private set => SetValue(CheckOkCountPropertyKey, value);
        }

        /// <summary>
        /// Получить результат фильтрации.
        /// </summary>
        public IReadOnlyList<IDocumentViewModel> FilterResult
        {
            // Holds a copy of the items the view exposed at the last rebuild, or null when no view
            // is set. Later changes to the view reach this list only through the next rebuild.
            get => (IReadOnlyList<IDocumentViewModel>)GetValue(FilterResultProperty);
            private set => SetValue(FilterResultPropertyKey, value);
        }

        /// <summary>
        /// The old and new values are read with 'as', so a null on either side (first assignment or
        /// clearing the view) is handled by the null checks further down.
        /// </summary>
        private static void OnCollectionViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (DocumentsViewFilteringBehavior)d;
            behavior.UpdateFilterResultAndCounters(e.OldValue as ICollectionView, e.NewValue as ICollectionView);
        }

        /// <summary>
        /// Shared by all five toggle properties, so changing any toggle re-runs the whole filter,
        /// not just the affected status.
        /// </summary>
        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (DocumentsViewFilteringBehavior)d;
            // Only the view's filter is re-evaluated here, and nothing happens when no view is
            // set. FilterResult and the counters are rebuilt only when the view raises
            // CollectionChanged.
            behavior.RefreshCollectionView();
        }

        private void RefreshCollectionView()
        {
            CollectionView?.Refresh();
        }

        /// <summary>
        /// Predicate installed on the view that returns the toggle matching the document's status.
        /// The cast requires every item to be an IDocumentViewModel; any other item throws
        /// InvalidCastException while filtering.
        /// </summary>
        private bool FilterFunc(object obj)
        {
            var documentViewModel = (IDocumentViewModel)obj;
            switch (documentViewModel.DocumentStatus)
            {
                case ChestnyZnakDocumentInfoState.New:
                    return IsCheckedNew;
                case ChestnyZnakDocumentInfoState.CreatedSuccessful:
                    return IsCheckedCreatedSuccessful;
                case ChestnyZnakDocumentInfoState.CreatedUnsuccessful:
                    return IsCheckedCreatedUnsuccessful;
                case ChestnyZnakDocumentInfoState.CheckNotOk:
                    return IsCheckedCheckNotOk;
                case ChestnyZnakDocumentInfoState.CheckOk:
                    return IsCheckedCheckOk;
                // ResponseMoreOneHour uses the CheckNotOk toggle, matching how
                // UpdateFilterCounters counts it, so the counts stay consistent with what the
                // toggle hides.
                case ChestnyZnakDocumentInfoState.ResponseMoreOneHour:
                    return IsCheckedCheckNotOk;
                default:
                    // A status outside the six handled cases throws during filtering, so adding a
                    // status value needs a new case here and in UpdateFilterCounters.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ClearCollectionView(ICollectionView collectionView)
        {
            if (collectionView is not null)
            {
                // Delegate.Remove compares delegates by target and method, so a new Predicate
                // wrapping this instance's FilterFunc matches the one installed earlier and
                // removes it. Any other predicates combined into the filter remain.
                collectionView.Filter = (Predicate<object>)Delegate.Remove(collectionView.Filter, new Predicate<object>(FilterFunc));
                // Unsubscribing stops the old view from triggering rebuilds of this behavior's
                // FilterResult and counters.
                collectionView.CollectionChanged -= CollectionViewChanged;
            }
        }

        private void UpdateFilterResultAndCounters(ICollectionView oldValue, ICollectionView newValue)
        {
            // Detaching first means at most one view at a time carries this filter and handler,
            // even when the same behavior is given several views in turn.
            ClearCollectionView(oldValue);
            if (newValue is not null)
            {
                // Assigning Filter replaces any predicate the new view already had instead of
                // combining with it.
                newValue.Filter = FilterFunc;
                newValue.CollectionChanged += CollectionViewChanged;
            }

            // Runs even when newValue is null, which resets FilterResult to null and all counters
            // to zero.
            UpdateFilterResultAndCounters();
        }

        private void CollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, whether add, remove, move or reset, triggers a full rebuild of
            // the snapshot and the counters rather than an incremental update.
            UpdateFilterResultAndCounters();
        }

        private void UpdateFilterResultAndCounters()
        {
            // Enumerating the view yields only the items that pass FilterFunc, in the view's
            // current order. Wrapping them in a new ObservableCollection gives bindings a new
            // reference on each rebuild.
            FilterResult = CollectionView is null
                               ? null
                               : new ObservableCollection<IDocumentViewModel>(CollectionView.Cast<IDocumentViewModel>());

            // Counters are derived separately from the source collection, not from the snapshot
            // built above.
            UpdateFilterCounters();
        }

        private void UpdateFilterCounters()
        {
            // The chained assignment zeroes all five counters before counting. Without it, counts
            // would accumulate across rebuilds.
            NewCount = CreatedSuccessfulCount = CreatedUnsuccessfulCount = CheckNotOkCount = CheckOkCount = 0;
            // SourceCollection bypasses the filter, so the counters cover every document. For
            // example, with sources New, CheckNotOk and ResponseMoreOneHour and only New checked,
            // FilterResult holds one item, NewCount is 1 and CheckNotOkCount is 2. With no view,
            // the empty array leaves every counter at zero.
            var documents = CollectionView?.SourceCollection.Cast<IDocumentViewModel>() ??
                            Array.Empty<IDocumentViewModel>();

            foreach (var documentViewModel in documents)
            {
                switch (documentViewModel.DocumentStatus)
                {
                    case ChestnyZnakDocumentInfoState.New:
                        // Each increment goes through the dependency property setter, so bound
                        // controls can see intermediate values while the loop runs.
                        ++NewCount;
                        break;
                    case ChestnyZnakDocumentInfoState.CreatedSuccessful:
                        ++CreatedSuccessfulCount;
                        break;
                    case ChestnyZnakDocumentInfoState.CreatedUnsuccessful:
                        ++CreatedUnsuccessfulCount;
                        break;
                    case ChestnyZnakDocumentInfoState.CheckNotOk:
                        ++CheckNotOkCount;
                        break;
                    case ChestnyZnakDocumentInfoState.CheckOk:
                        ++CheckOkCount;
                        break;
                    // Counted as CheckNotOk, matching the mapping FilterFunc uses for this status.
                    case ChestnyZnakDocumentInfoState.ResponseMoreOneHour:
                        ++CheckNotOkCount;
                        break;
                    default:
                        // An unhandled status stops counting partway through, leaving the counters
                        // incremented so far and the rest at zero.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
