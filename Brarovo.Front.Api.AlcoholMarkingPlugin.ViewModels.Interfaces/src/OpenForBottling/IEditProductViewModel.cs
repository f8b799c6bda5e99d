/*
 * Window view model for editing one product line: its id, name and volume, an excise stamp editing
 * flag, and commands to approve, cancel, delete a stamp, change the product or change the volume.
 */
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling
{
    public interface IEditProductViewModel : IWindowViewModelBase<IEditProductViewModel>
    {
        Guid ProductId { get; }
        string ProductName { get; }
        int Volume { get; }
        bool IsExciseStampEditing { get; }
        ICommand ApproveCommand { get; }
        ICommand DeleteExciseStampCommand { get; }
        ICommand CancelCommand { get; }
        ICommand ChangeProductCommand { get; }
        ICommand ChangeVolumeCommand { get; }
    }
}
