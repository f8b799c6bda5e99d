/*
 * Window view model for a scan prompt: a message, whether skip is shown, whether a scan is
 * running, and close and skip commands.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface IScanViewModel : IWindowViewModelBase<IScanViewModel>
    {
        string Message { get; }
        bool IsShowSkip { get; }
        bool IsScanningCode { get; }
        ICommand CloseCommand { get; }
        ICommand SkipCommand { get; }
    }
}
