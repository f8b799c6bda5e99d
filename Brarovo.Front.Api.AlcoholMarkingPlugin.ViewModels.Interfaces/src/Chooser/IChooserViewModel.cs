/*
 * Window view model for picking one item from a searchable list. It joins the window and search
 * contracts, exposes the items, offers select, save and close commands, and returns the picked
 * entity as an untyped Result.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser
{
    public interface IChooserViewModel : IWindowViewModelBase<IChooserViewModel>, ISearchViewModel
    {
        #region Commands

        ICommand SelectCommand { get; }
        ICommand SaveResultCommand { get; }
        ICommand CloseCommand { get; }

        #endregion

        #region Properties

        IReadOnlyList<IChooserItemViewModel> Items { get; }

        object Result { get; }

        GroupFilter GroupFilter { get; }

        #endregion
    }
}
