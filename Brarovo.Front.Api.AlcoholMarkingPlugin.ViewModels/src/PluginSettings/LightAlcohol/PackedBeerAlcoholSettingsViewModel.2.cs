/*
 * Settings page view model for packed beer. Besides exposing the edited config and passing the
 * bool-setting delegate to its base, it offers four commands. Each command calls closeAction with
 * its own SettingsAndOperationsEnum value, so the receiver carries out the matching operation.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.LightAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol
{
    internal sealed class PackedBeerAlcoholSettingsViewModel : ContentSettingsViewModelBase<IPackedBeerAlcoholSettingsViewModel>, IPackedBeerAlcoholSettingsViewModel
    {
        public PackedBeerAlcoholSettingsViewModel(
            ConfigViewModel changedConfig,
            Action<string, string, string, Action<bool>> changeBoolSettingAction,
            Action<Data.Interfaces.Enums.SettingsAndOperationsEnum?> closeAction)
            : base(changeBoolSettingAction)
        {
            ChangedConfig = changedConfig;

            NomenclatureCommand = new Core.Common.Command(
                () => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.NomenclatureForPackedBeer));

            // The keg beer write-off flag is also requested from this page, using a value distinct
            // from the packed beer flag on the next command.
            SetIsSendKegBeerEgaisWriteOffActsCommand = new Core.Common.Command(
                () => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.IsSendKegBeerEgaisWriteOffActs));

            SetIsSendPackedBeerEgaisWriteOffActsCommand = new Core.Common.Command(
                () => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.IsSendPackedBeerEgaisWriteOffActs));

            // Only signals the choice; this class does not open the sales list itself.
            ShowPackedBeerMarkSalesInfoCommand = new Core.Common.Command(
                () => closeAction(Data.Interfaces.Enums.SettingsAndOperationsEnum.ShowPackedBeerMarkSalesInfo));
        }

        public Interfaces.PluginSettings.IConfigViewModel ChangedConfig { get; }

        public System.Windows.Input.ICommand NomenclatureCommand { get; }

        public System.Windows.Input.ICommand SetIsSendKegBeerEgaisWriteOffActsCommand { get; }

        public System.Windows.Input.ICommand SetIsSendPackedBeerEgaisWriteOffActsCommand { get; }

        public System.Windows.Input.ICommand ShowPackedBeerMarkSalesInfoCommand { get; }
    }
}
