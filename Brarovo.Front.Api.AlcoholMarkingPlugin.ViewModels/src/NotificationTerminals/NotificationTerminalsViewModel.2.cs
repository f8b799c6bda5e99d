/*
 * Lets the user choose which terminals are enabled for volume notifications. Each
 * TerminalConfigModel is wrapped in a TerminalItemViewModel that holds its own copy of the enabled
 * flag, so edits stay in the wrappers. The save command copies each flag back to its model and
 * sets Result to true. An all-terminals switch forces every item on and locks the items from
 * editing, and turning it off unlocks them. When volume notifications are in use, saving needs at
 * least one enabled terminal.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals
{
    public sealed class NotificationTerminalsViewModel : WindowViewModelBase<INotificationTerminalsViewModel>, INotificationTerminalsViewModel
    {
        public override string Title { get; set; } = UIResources.VolumeNotificationTerminals;

        public NotificationTerminalsViewModel(bool isAllTerminalsSelected,
                                              ObservableCollection<TerminalConfigModel> terminals,
                                              bool isUseVolumeNotifications)
        {
            this.isUseVolumeNotifications = isUseVolumeNotifications;

            // Each wrapper copies its model's flag, so edits here leave the models unchanged until
            // ExitWithSaveResult runs.
            Terminals = new ObservableCollection<ITerminalItemViewModel>(terminals.Select(t => new TerminalItemViewModel(t)));
            this.isAllTerminalsSelected = isAllTerminalsSelected;
            // Starting with all selected only locks the items. Unlike the setter, it does not
            // force IsEnabled to true, so the items keep the models' stored flags.
            if (isAllTerminalsSelected)
                SetTerminalsInteractive(false);

            SaveResultCommand = new ExitWindowAfterExecutingCommand(ExitWithSaveResult, CanSave);
        }

        private void ExitWithSaveResult()
        {
            foreach (var terminal in Terminals.OfType<TerminalItemViewModel>())
                terminal.ApplyChanges();
            // Result stays null unless this save path ran.
            Result = true;
        }

        private bool CanSave()
        {
            // Example: with notifications on and three terminals all disabled, the command cannot
            // run, and enabling any one allows it. With notifications off, any state can be saved.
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

                // Turning the switch on sets every item's IsEnabled before locking, so a later
                // save enables every model. Turning it off only unlocks the items and leaves their
                // flags as they were.
                if (value)
                {
                    foreach (var terminalItemViewModel in Terminals)
                        terminalItemViewModel.IsEnabled = true;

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

        private bool isAllTerminalsSelected;
        private readonly bool isUseVolumeNotifications;

        private void SetTerminalsInteractive(bool isInteractive)
        {
            foreach (var terminal in Terminals.OfType<TerminalItemViewModel>())
                terminal.IsInteractive = isInteractive;
        }
    }

    /// <summary>
    /// IsEnabled is buffered here and written to the model by ApplyChanges; IsInteractive is view
    /// state only and never reaches the model.
    /// </summary>
    internal sealed class TerminalItemViewModel : BindableBase, ITerminalItemViewModel
    {
        public TerminalItemViewModel(TerminalConfigModel model)
        {
            this.model = model;
            isEnabled = model.IsEnabled;
        }

        public string Name => model.Name;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsInteractive
        {
            get => isInteractive;
            set
            {
                if (isInteractive == value)
                    return;
                isInteractive = value;
                RaisePropertyChanged(nameof(IsInteractive));
            }
        }

        public void ApplyChanges()
        {
            model.IsEnabled = isEnabled;
        }

        private readonly TerminalConfigModel model;
        private bool isEnabled;
        /// <summary>
        /// Items start editable; the window locks them only while all terminals are selected.
        /// </summary>
        private bool isInteractive = true;
    }
}
