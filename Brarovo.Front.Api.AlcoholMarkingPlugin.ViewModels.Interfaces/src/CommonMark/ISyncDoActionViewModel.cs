/*
 * Window view model that shows a settable message and one action command, with CanDoAction saying
 * whether that action is available.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    public interface ISyncDoActionViewModel : IWindowViewModelBase<ISyncDoActionViewModel>
    {
        string Message { get; set; }
        ICommand DoActionCommand { get; }
        bool CanDoAction { get; }
    }
}
