/*
 * Contract for a window view model that shows one tap's name, product, marking code, dates and
 * last document status, with commands to close the window and disconnect the keg.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps
{
    /// <summary>
    /// Интерфейс ViewModel для окна отображения информации о конкретном кране.
    /// </summary>
    public interface ISingleTapViewModel : IWindowViewModelBase<ISingleTapViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        string Name { get; }

        string ProductName { get; }

        string CommodityMark { get; }

        DateTime? DateTime { get; }

        DateTime? Expiration { get; }

        DateTime? RequestDateTime { get; }

        string DocumentStatus { get; }

        string DocumentDescription { get; }

        /// <summary>
        /// Read-only here; the interface itself does not tie this flag to DisconnectingKegCommand.
        /// </summary>
        bool CanDisconnectingKeg { get; }

        ICommand CloseCommand { get; }

        ICommand DisconnectingKegCommand { get; }
    }
}
