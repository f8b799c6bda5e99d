/*
 * Combines any number of predicates into one Filter that accepts an object only when every added
 * predicate returns true; with none added, it accepts everything. The constructor binds Filter
 * once to InternalFilter, so it reflects later AddFilter and RemoveFilter calls without being
 * reassigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public class GroupFilter : INotifyPropertyChanged
    {
        private List<Predicate<object>> filters;

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public Predicate<object> Filter { get; }

        public GroupFilter()
        {
            filters = new List<Predicate<object>>();
            Filter = InternalFilter;
        }

        private bool InternalFilter(object o)
        {
            // Stops at the first predicate that rejects, so the order in which filters were added
            // decides which predicates run.
            foreach (var filter in filters)
            {
                if (!filter(o))
                {
                    return false;
                }
            }
            return true;
        }

        public void AddFilter(Predicate<object> filter)
        {
            // Contains uses delegate equality, so a delegate with the same method and target as an
            // existing one is not added twice.
            if (!filters.Contains(filter))
            {
                filters.Add(filter);
            }
        }

        public void RemoveFilter(Predicate<object> filter)
        {
            if (filters.Contains(filter))
            {
                filters.Remove(filter);
            }
        }
    }
}
