/*
 * Wraps one terminal config for editing. The enabled flag is copied at construction and edited
 * locally, and only ApplyChanges writes it back to the config.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.NotificationTerminals;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.NotificationTerminals
{
    internal sealed class TerminalItemViewModel : BindableBase, ITerminalItemViewModel
    {
        private readonly TerminalConfigModel model;

        private bool isEnabled;
        /// <summary>
        /// Items start interactive, and the parent view model clears this flag to lock an item.
        /// </summary>
        private bool isInteractive = true;

        public TerminalItemViewModel(TerminalConfigModel model)
        {
            this.model = model;
            isEnabled = model.IsEnabled;
        }

        /// <summary>
        /// Name is read from the config on each access, not copied.
        /// </summary>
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
            // The parent calls this only on save, and IsInteractive is view state that is not
            // written back.
            model.IsEnabled = isEnabled;
        }
    }
}
