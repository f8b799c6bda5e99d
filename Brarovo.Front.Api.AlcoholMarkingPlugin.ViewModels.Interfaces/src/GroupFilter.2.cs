using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    /// <summary>Класс фильтрации для списков.</summary>
    public class GroupFilter : INotifyPropertyChanged
    {
        /// <summary>Список фильтров.</summary>
        private List<Predicate<object>> filters;

        /// <summary>Событие изменения значения свойства.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Вызов события изменения значения свойства.</summary>
        public void RaisePropertyChanged([CallerMemberName]string propertyName=null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Конструктор <see cref="GroupFilter"/>.
        /// </summary>
        public GroupFilter()
        {
            filters = new List<Predicate<object>>();
            // Filter is bound once to InternalFilter, so the delegate given to a view never
            // changes and later AddFilter or RemoveFilter calls take effect without rebinding.
            // Nothing in this class raises a change notification when the filter set changes.
            Filter = InternalFilter;
        }

        /// <summary>
        /// Итоговый предикат фильтрации.
        /// </summary>
        public Predicate<object> Filter { get; }

        /// <summary>
        /// Внутренний фильтр.
        /// </summary>
        /// <param name="o">Проверяемый обьект.</param>
        /// <returns>True - обьект одобрен, False - не одобрен.</returns>
        private bool InternalFilter(object o)
        {
            // Predicates are combined with AND in the order they were added, and the first false
            // result stops the loop. With no filters, every object passes.
            foreach (var c in filters)
            {
                if (!c(o))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Добавляет фильтр в список фильтров.</summary>
        /// <param name="filter">Добавляемый фильтр. Не будет добавлен, если есть в списке фильтров <see cref="filters"/>.</param>
        public void AddFilter(Predicate<object> filter)
        {
            // Duplicates are found by delegate equality, meaning the same method on the same
            // target. A second call with an equal delegate is ignored, so each predicate runs
            // once.
            if (!filters.Contains(filter))
            {
                filters.Add(filter);
            }
        }

        /// <summary>
        /// Удаляет переданный фильтр из списка фильтров <see cref="GroupFilter"/>.
        /// </summary>
        /// <param name="filter">Удаляемый фильтр. Если его нет в списке <see cref="filters"/>, то действий не происходит.</param>
        public void RemoveFilter(Predicate<object> filter)
        {
            // Removal also matches by delegate equality, so pass the same delegate that was added,
            // such as a stored instance.
            if (filters.Contains(filter))
            {
                filters.Remove(filter);
            }
        }
    }
}
