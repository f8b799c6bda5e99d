/*
 * Backs the strong-alcohol operations page: open for bottling, leftover inventory and excise stamp
 * volume change. It stores the edited configuration for the view. It also builds three
 * parameterless commands, each forwarding the shared close callback, an operation enum value and a
 * localized title to the base class's InvokeSettingsOperation.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol
{
    [UsedImplicitly]
    internal sealed class StrongAlcoholOperationsViewModel : ContentSettingsViewModelBase<IStrongAlcoholOperationsViewModel>, IStrongAlcoholOperationsViewModel
    {
        public StrongAlcoholOperationsViewModel(ConfigViewModel changedConfig,
                                                Action<string, string, string, Action<bool>> changeBoolSettingAction,
                                                Action<SettingsAndOperationsEnum?> closeAction) : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            // The bottling and leftover commands pass the same enum values and titles as the
            // matching commands on the main operations page, so both pages hand the base identical
            // arguments.
            OpenForBottlingCommand = new Command(() => InvokeSettingsOperation(closeAction, SettingsAndOperationsEnum.OperationStrongAlcoholOpenForBottling, UIResources.OpenForBottling));

            InventariseLeftOversCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                    SettingsAndOperationsEnum.OperationStrongAlcoholInventariseLeftOvers,
                                                                                    UIResources.InventariseLeftovers));

            // Only this page offers the excise stamp volume command, and the main operations page
            // has no counterpart.
            ChangeExciseStampVolumeCommand = new Command(() => InvokeSettingsOperation(closeAction,
                                                                                       SettingsAndOperationsEnum.OperationStrongAlcoholChangeExciseStampVolume,
                                                                                       UIResources.ChangePoppedExciseStampVolume));
        }


        /// <summary>
        /// The property has no setter, so the config reference is fixed at construction to whatever
        /// the caller passed.
        /// </summary>
        public IConfigViewModel ChangedConfig { get; }

        public ICommand OpenForBottlingCommand { get; }

        public ICommand InventariseLeftOversCommand { get; }

        public ICommand ChangeExciseStampVolumeCommand { get; }
    }
}
