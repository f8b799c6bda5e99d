/*
 * Edits which terminals receive volume notifications. Each terminal config is wrapped in an item
 * view model, and edits stay on the items until save. Saving copies them back to the configs and
 * sets Result to true. An all-terminals switch forces every item on and locks the items while it
 * is set. When volume notifications are in use, saving requires at least one enabled terminal.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals
{
    public sealed class NotificationTerminalsViewModel : WindowViewModelBase<INotificationTerminalsViewModel>, INotificationTerminalsViewModel
    {
        private readonly bool isUseVolumeNotifications;

        private bool isAllTerminalsSelected;

        public override string Title { get; set; } = Api.AlcoholMarkingPlugin.Localization.UIResources.VolumeNotificationTerminals;

        public NotificationTerminalsViewModel(
            bool isAllTerminalsSelected,
            ObservableCollection<TerminalConfigModel> terminals,
            bool isUseVolumeNotifications)
        {
            this.isUseVolumeNotifications = isUseVolumeNotifications;
            Terminals = new ObservableCollection<ITerminalItemViewModel>(terminals.Select(t => new TerminalItemViewModel(t)));
            this.isAllTerminalsSelected = isAllTerminalsSelected;
            // On construction the items are only locked when all are selected, not forced on, so
            // they keep their stored IsEnabled values until the switch is toggled.
            if (isAllTerminalsSelected)
                SetTerminalsInteractive(false);
            SaveResultCommand = new ExitWindowAfterExecutingCommand(ExitWithSaveResult, CanSave);
        }

        private void ExitWithSaveResult()
        {
            // Item edits reach the configs only here, so until this runs the configs stay
            // unchanged and Result stays null.
            foreach (var terminal in Terminals.OfType<TerminalItemViewModel>())
                terminal.ApplyChanges();
            Result = true;
        }

        private bool CanSave()
        {
            // Example: with volume notifications on and every terminal unchecked, CanSave returns
            // false, while with them off saving is always allowed.
            if (isUseVolumeNotifications)
                return Terminals.Any(t => t.IsEnabled);

            return true;
        }

        public bool IsAllTerminalsSelected
        {
            get => isAllTerminalsSelected;
            set
            {
                if (isAllTerminalsSelected == value)
                    return;

                isAllTerminalsSelected = value;
                RaisePropertyChanged(nameof(IsAllTerminalsSelected));

                // Turning the switch on enables every item before locking it, while turning it off
                // only unlocks them and leaves all items enabled.
                if (value)
                {
                    foreach (var terminal in Terminals)
                        terminal.IsEnabled = true;
                    SetTerminalsInteractive(false);
                }
                else
                {
                    SetTerminalsInteractive(true);
                }
            }
        }

        public ObservableCollection<ITerminalItemViewModel> Terminals { get; }

        public ICommand SaveResultCommand { get; }

        public bool? Result { get; private set; }

        private void SetTerminalsInteractive(bool isInteractive)
        {
            foreach (var terminal in Terminals.OfType<TerminalItemViewModel>())
                terminal.IsInteractive = isInteractive;
        }
    }
}
