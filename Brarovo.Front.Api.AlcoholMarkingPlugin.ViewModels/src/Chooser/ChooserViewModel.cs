using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser
{
    /// <summary>
    /// Picks one item of a list, each shown by displaySelector and found by a search typed on the
    /// on-screen keyboard; selected starts selected. OK gives the selected item and Cancel gives
    /// null, both as Result and to closeAction; without a closeAction they close the window.
    /// </summary>
    public sealed class ChooserViewModel<T> : WindowViewModelBase<IChooserViewModel>, IChooserViewModel
        where T : class
    {
        private readonly Action<T> closeAction;

        private readonly IKeyboardViewModelFactory keyboardViewModelFactory = new DefaultKeyboardViewModelFactory();

        private string searchResult;

        public ChooserViewModel(string title, IEnumerable<T> collection, Func<T, string> displaySelector, T selected,
            Action<T> closeAction = null)
        {
            Title = title;
            this.closeAction = closeAction;
            Items = collection.Select(i => new ChooserItemViewModel(i, displaySelector(i)) { IsSelected = Equals(i, selected) }).ToList();
            SelectCommand = new Command<IChooserItemViewModel>(item =>
            {
                foreach (var i in Items)
                {
                    i.IsSelected = ReferenceEquals(i, item);
                }
            });
            SaveResultCommand = new Command(() => Close(Items.FirstOrDefault(i => i.IsSelected)?.Entity as T));
            CloseCommand = new Command(() => Close(null));
            SearchCommand = new Command(() => PopupContent = keyboardViewModelFactory.Create(Search, SearchResult));
            ResetSearchCommand = new Command(() => SearchResult = null);
        }

        public override string Title { get; set; }

        public IReadOnlyList<IChooserItemViewModel> Items { get; }

        /// <summary>The chosen item; null until OK, and after Cancel.</summary>
        public T Result { get; private set; }

        object IChooserViewModel.Result => Result;

        public GroupFilter GroupFilter { get; } = new GroupFilter();

        public string SearchResult
        {
            get => searchResult;
            private set
            {
                if (searchResult == value)
                {
                    return;
                }

                searchResult = value;
                RaisePropertyChanged(nameof(SearchResult));
            }
        }

        public ICommand SelectCommand { get; }

        public ICommand SaveResultCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand SearchCommand { get; }

        public ICommand ResetSearchCommand { get; }

        /// <summary>
        /// A cancelled keyboard (null) keeps the search; an empty text clears it.
        /// </summary>
        private void Search(string text)
        {
            if (text != null)
            {
                SearchResult = text == string.Empty ? null : text;
            }

            PopupContent = null;
        }

        private void Close(T result)
        {
            Result = result;
            if (closeAction != null)
            {
                closeAction(result);
            }
            else
            {
                CloseBaseWindowAction?.Invoke();
            }
        }
    }
}
