/*
 * Lists taps, reloads them on demand and opens a detail popup for a chosen tap. The initial list
 * comes from the constructor. UpdateCommand replaces it with whatever getTaps returns, and the
 * detail popup's close callback triggers that same reload when a keg was disconnected. Errors
 * during a reload are shown in a popup rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps
{
    /// <summary>
    /// ViewModel для окна отображения точек розлива
    /// </summary>
    public sealed class TapsInfoViewModel : WindowViewModelBase<ITapsInfoViewModel>, ITapsInfoViewModel
    {
        public override string Title { get; set; } = UIResources.TapsInfo;

        public TapsInfoViewModel(IReadOnlyCollection<ITapViewModel> taps,
            Func<IReadOnlyCollection<ITapViewModel>> getTaps,
            Action<Guid> disconnectingKegAction)
        {
            // Copies the given taps into a new observable collection, so later reloads never
            // modify the caller's collection.
            this.Taps = new ObservableCollection<ITapViewModel>(taps);

            UpdateCommand = new Command(() =>
            {
                try
                {
                    // A fresh collection replaces the old one, so Taps raises a change
                    // notification on every successful reload; on failure the previous list stays.
                    this.Taps = new ObservableCollection<ITapViewModel>(getTaps());
                }
                catch (Exception e)
                {
                    PopupContent = new Message.OkMessageViewModel(
                        UIResources.Error,
                        e.Message,
                        () => { PopupContent = null; });
                }
            });

            ShowTapInfoCommand = new Command<ITapViewModel>(x =>
            {
                PopupContent = new SingleTapViewModel(
                    x,
                    disconnectingKegAction,
                    (bool isTapChanged) =>
                    {
                        // The popup is cleared before reloading, so any error popup from the
                        // reload is the one left visible.
                        PopupContent = null;
                        if (isTapChanged)
                        {
                            this.UpdateCommand.Execute(null);
                        }
                    });
            });
        }

        private ObservableCollection<ITapViewModel> taps;

        /// <summary>
        /// Актуальная информация по точке розлива и привязанному к ней
        /// документу эмиссии пива от Честный Знак
        /// </summary>
        public ObservableCollection<ITapViewModel> Taps
        {
            get { return taps; }
            set
            {
                if (Equals(value, taps)) return;
                taps = value;
                RaisePropertyChanged(nameof(Taps));
            }
        }

        public ICommand UpdateCommand { get; }

        public ICommand ShowTapInfoCommand { get; }
    }
}
