/*
 * Window view model for on-screen text entry: an editable Input, a settable Result, and commands
 * to save the changes or close.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface IKeyboardViewModel : IWindowViewModelBase<IKeyboardViewModel>
    {
        #region Commands

        ICommand SaveChangesCommand { get; }
        ICommand CloseCommand { get; }

        #endregion
        string Result { get; set; }

        string Input { get; set; }
    }
}
