/*
 * Backs the plugin settings window, where each tab area shows one replaceable subtab view model,
 * and buttons on the tab swap which one is shown. The constructor reads the stored config once
 * into a shared ConfigViewModel, which most subtab view models receive. Commands log the pressed
 * button and then either build a new subtab view model or open an info popup built from a fresh
 * read of the config. Every yes/no switch of a boolean setting goes through
 * BoolSettingChangingConfirmation, which shows a confirmation popup before inverting the value.
 * Child view models can set FunctionToCallAfterCloseWindow, which closes the window and leaves the
 * chosen value for the main window's view model to act on.
 */
#region

using System;
using System.Reactive.Subjects;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Main;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings
{
    /// <summary>
    /// Window view model for the settings dialog; popups are shown by assigning PopupContent and
    /// are closed again by setting it to null.
    /// </summary>
    public sealed class PluginSettingsViewModel : WindowViewModelBase<IPluginSettingsViewModel>, IPluginSettingsViewModel
    {
        /// <summary>
        /// Services and factories reached through their Value members when the config, the config
        /// view model dependencies or plugin operations are needed.
        /// </summary>
        private readonly IPluginSettingsViewModelDependencies deps;

        /// <summary>
        /// Builds the default dependency set and delegates to the main constructor.
        /// </summary>
        public PluginSettingsViewModel()
            : this(new PluginSettingsViewModelDependencies())
        {
        }

        /// <summary>
        /// Window title, taken from the localized resources.
        /// </summary>
        public override string Title { get; set; } =
            UIResources.AlcoholMarkingPluginSettings;

        /// <summary>
        /// Order matters: configViewModel is readonly and must be built here before the subtab view
        /// models that receive it. Commands are created before the default subtabs are shown, and
        /// the close command reads CloseBaseWindowAction only when it runs.
        /// </summary>
        public PluginSettingsViewModel(IPluginSettingsViewModelDependencies deps)
        {
            this.deps = deps;
            // Config is read once here. Later edits in the window act on this view model, and
            // UpdateSettings refreshes it in place.
            configViewModel = deps.ConfigService.Value.GetConfig()
                .ToConfigViewModel(deps.ConfigViewModelDependencies.Value);
            // The home area gets the confirmation callback and a setter lambda; assigning a
            // non-null value through that lambda closes the window.
            MainOperationsViewModel = new MainOperaionsViewModel(BoolSettingChangingConfirmation,
                r => FunctionToCallAfterCloseWindow = r);
            // Each Create* method fills one group of command properties; they only build Command
            // objects and touch no subtab yet.
            CreateMarkCommands();
            CreateLightAlcoholCommands();
            CreateCommonSettingsCommands();
            CreateStrongAlcoholCommands();
            InitializeDefaultSelectedSubtabs();
            // The lambda defers the lookup of CloseBaseWindowAction until the command is executed.
            CloseWindowCommand = new Command(() => { CloseBaseWindowAction.Invoke(); });
        }

        /// <summary>
        /// Shows the first subtab of each area when the window opens, built the same way as by the
        /// matching command: withdrawal, packed beer, strong alcohol operations and nomenclature
        /// loading.
        /// </summary>
        private void InitializeDefaultSelectedSubtabs()
        {
            // Инициализируем начальные вкладки
            MarkViewModel = new WithdrawalSettingsViewModel(BoolSettingChangingConfirmation, r =>
                FunctionToCallAfterCloseWindow = r);
            LightAlcoholViewModel = new PackedBeerAlcoholSettingsViewModel(
                configViewModel,
                BoolSettingChangingConfirmation, r =>
                    FunctionToCallAfterCloseWindow = r);
            StrongAlcoholViewModel = new StrongAlcoholOperationsViewModel(configViewModel, BoolSettingChangingConfirmation,
                r => FunctionToCallAfterCloseWindow = r);
            CommonSettingsViewModel = new NomenclatureSettingsViewModel(configViewModel,
                BoolSettingChangingConfirmation, r => FunctionToCallAfterCloseWindow = r);
        }

        /// <summary>
        /// Command properties are assigned once by the Create* methods, hence the private setters.
        /// </summary>
        public ICommand WithdrawalSettingsCommand { get; private set; }
        public ICommand MarkSettingsCommand { get; private set; }
        public ICommand MarkSettingsInfoCommand { get; private set; }

        public ICommand DraughtBeerSettingsCommand { get; private set; }
        public ICommand PackedBeerAlcoholSettingsCommand { get; private set; }
        public ICommand LightAlcoholSettingsCommand { get; private set; }
        public ICommand LightAlcoholSettingsInfoCommand { get; private set; }

        public ICommand NomenclatureSettingsCommand { get; private set; }
        public ICommand ModulesUsingSettingsCommand { get; private set; }

        public ICommand StrongAlcoholOperationsCommand { get; private set; }
        public ICommand StrongAlcoholTimeSettingsCommand { get; private set; }
        public ICommand StrongAlcoholCommonSettingsCommand { get; private set; }
        public ICommand StrongAlcoholInfoCommand { get; private set; }
        /// <summary>
        /// Get-only, assigned in the constructor.
        /// </summary>
        public ICommand CloseWindowCommand { get; }

        /// <summary>
        /// Each strong alcohol subtab command logs the button and then assigns a newly built view
        /// model, so a press creates a new instance even when that subtab is already shown.
        /// </summary>
        private void CreateStrongAlcoholCommands()
        {
            StrongAlcoholOperationsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.Operations);
                StrongAlcoholViewModel = new StrongAlcoholOperationsViewModel(configViewModel,
                    BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });


            StrongAlcoholTimeSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.SaleTime);
                StrongAlcoholViewModel = new StrongAlcoholTimeSettingsViewModel(configViewModel,
                    BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });


            StrongAlcoholCommonSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.Settings);
                StrongAlcoholViewModel = new StrongAlcoholCommonSettingsViewModel(configViewModel,
                    BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });

            // Reads the config from the service again instead of using configViewModel. The popup
            // gets a callback that clears PopupContent so it can close itself.
            StrongAlcoholInfoCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.SettingsInfoTitle);
                PopupContent = new StrongAlcoholTabSettingsInfoViewModel(
                    deps.ConfigService.Value.GetConfig().ToStrongAlcoholViewModel(), () => PopupContent = null);
            });
        }

        /// <summary>
        /// Nomenclature and module subtabs share the CommonSettingsViewModel slot.
        /// </summary>
        private void CreateCommonSettingsCommands()
        {
            NomenclatureSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.NomenclatureLoading);
                CommonSettingsViewModel = new NomenclatureSettingsViewModel(configViewModel, BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });
            ModulesUsingSettingsCommand =
                new Command(() =>
                {
                    PluginButtonPressLogger.LogPressedButton(UIResources.Modules);
                    // Unlike the nomenclature subtab, this one gets no close-window callback, so
                    // it cannot set FunctionToCallAfterCloseWindow.
                    CommonSettingsViewModel =
                        new ModulesUsingSettingsViewModel(configViewModel, BoolSettingChangingConfirmation);
                });
        }


        /// <summary>
        /// Packed beer, draught beer and light alcohol settings share the LightAlcoholViewModel
        /// slot; the info command opens a popup instead.
        /// </summary>
        private void CreateLightAlcoholCommands()
        {
            PackedBeerAlcoholSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.PackedBeerAlcohol);
                LightAlcoholViewModel = new PackedBeerAlcoholSettingsViewModel(
                    configViewModel, BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });

            DraughtBeerSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.DraughtBeer);
                // Namespace-qualified to pick the LightAlcohol variant of
                // DraughtBeerSettingsViewModel rather than the one from the imported
                // Settings.DraughtBeer namespace.
                LightAlcoholViewModel = new LightAlcohol.DraughtBeerSettingsViewModel(configViewModel, BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });

            LightAlcoholSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.Settings);
                LightAlcoholViewModel = new LightAlcoholSettingsViewModel(configViewModel,
                    BoolSettingChangingConfirmation,
                    r => FunctionToCallAfterCloseWindow = r);
            });

            LightAlcoholSettingsInfoCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.SettingsInfoTitle);
                // The discount name comes from configViewModel's id while the rest comes from a
                // fresh config read. With an id set, the name of the discount type found by that
                // id is passed, or null when the lookup returns nothing. With no id, null is
                // passed without a lookup.
                PopupContent = new DraughtBeerTabSettingsInfoViewModel(
                    deps.ConfigService.Value.GetConfig().ToDraughtBeerViewModel(
                        configViewModel.DiscountForRoundingId.HasValue
                            ? deps.PluginOperations.Value
                                .TryGetDiscountTypeById(configViewModel.DiscountForRoundingId.Value)?.Name
                            : null), () => PopupContent = null);
            });
        }

        /// <summary>
        /// Withdrawal and mark settings share the MarkViewModel slot; the info command opens a
        /// popup.
        /// </summary>
        private void CreateMarkCommands()
        {
            WithdrawalSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.WithdrawalOperationsTitle);
                // The withdrawal subtab is built without the config view model, only with the
                // confirmation and close callbacks.
                MarkViewModel = new WithdrawalSettingsViewModel(BoolSettingChangingConfirmation, r =>
                    FunctionToCallAfterCloseWindow = r);
            });
            MarkSettingsCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.Settings);
                MarkViewModel = new MarkSettingsViewModel(configViewModel, BoolSettingChangingConfirmation, r =>
                    FunctionToCallAfterCloseWindow = r);
            });
            MarkSettingsInfoCommand = new Command(() =>
            {
                PluginButtonPressLogger.LogPressedButton(UIResources.SettingsInfoTitle);
                PopupContent = new CommonMarkTabSettingsInfoViewModel(
                    deps.ConfigService.Value.GetConfig().ToCommonMarkViewModel(), () => PopupContent = null);
            });
        }

        /// <summary>
        /// Обновляет отображение настроек (например если глобально изменен конфиг)
        /// </summary>
        /// <param name="newSettings"></param>
        public void UpdateSettings(Core.LocalConfigs.Config newSettings)
        {
            // Updates the existing instance rather than replacing it, since the field is readonly
            // and the same object was handed to the subtab view models.
            configViewModel.Update(newSettings);
        }

        /// <summary>
        /// Shared, editable view of the config; built once in the constructor and never reassigned.
        /// </summary>
        private readonly ConfigViewModel configViewModel;

        /// <summary>
        /// Действие, которое необходимо выполнить после закрытия окна настроек (если действие нужно выполнить во вью-модели главного окна)
        /// </summary>
        internal SettingsAndOperationsEnum? functionToCallAfterCloseWindow;

        /// <summary>
        /// Assigning a value stores it first and then closes the window, so whoever handles the
        /// close can read it. Assigning null only clears it and leaves the window open.
        /// </summary>
        public SettingsAndOperationsEnum? FunctionToCallAfterCloseWindow
        {
            get => functionToCallAfterCloseWindow;
            set
            {
                functionToCallAfterCloseWindow = value;
                if (value.HasValue)
                {
                    CloseBaseWindowAction.Invoke();
                }
            }
        }

        private int selectedTabIndex;

        /// <summary>
        /// Setting the current index again does nothing: no log entry and no change notification. A
        /// new index is stored, logged, then announced.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                if (Equals(value, selectedTabIndex))
                {
                    return;
                }

                selectedTabIndex = value;
                LogSelectedTab(value);
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Maps tab positions 0 to 4 to localized tab names for the button log. For example, index
        /// 2 logs the LightAlcohol label, while any index outside 0 to 4 yields null and nothing is
        /// logged.
        /// </summary>
        private static void LogSelectedTab(int tabIndex)
        {
            var tabName = tabIndex switch
            {
                0 => UIResources.Home,
                1 => UIResources.Egais,
                2 => UIResources.LightAlcohol,
                3 => UIResources.Marking,
                4 => UIResources.CommonSettings,
                _ => null
            };

            if (tabName != null)
            {
                PluginButtonPressLogger.LogPressedButton(tabName);
            }
        }

        /// <summary>
        /// Home area view model, created once in the constructor and never replaced.
        /// </summary>
        public object MainOperationsViewModel { get; }

        private object markViewModel;

        /// <summary>
        /// Current subtab of the marking area. The four slot properties are typed as object, and
        /// each skips notification when the new value Equals the old one.
        /// </summary>
        public object MarkViewModel
        {
            get => markViewModel;
            set
            {
                if (Equals(value, markViewModel))
                {
                    return;
                }

                markViewModel = value;
                RaisePropertyChanged(nameof(MarkViewModel));
            }
        }

        private object lightAlcoholViewModel;

        public object LightAlcoholViewModel
        {
            get => lightAlcoholViewModel;
            set
            {
                if (Equals(value, lightAlcoholViewModel))
                {
                    return;
                }

                lightAlcoholViewModel = value;
                RaisePropertyChanged(nameof(LightAlcoholViewModel));
            }
        }

        private object commonSettingsViewModel;

        public object CommonSettingsViewModel
        {
            get => commonSettingsViewModel;
            set
            {
                if (Equals(value, commonSettingsViewModel))
                {
                    return;
                }

                commonSettingsViewModel = value;
                RaisePropertyChanged(nameof(CommonSettingsViewModel));
            }
        }

        private object strongAlcoholViewModel;

        public object StrongAlcoholViewModel
        {
            get => strongAlcoholViewModel;
            set
            {
                if (Equals(value, strongAlcoholViewModel))
                {
                    return;
                }

                strongAlcoholViewModel = value;
                RaisePropertyChanged(nameof(StrongAlcoholViewModel));
            }
        }

        /// <summary>
        /// Reads the setting's current value to choose the prompt: a setting that is now true shows
        /// disableConfirmationText, one that is false shows enableConfirmationText. For example,
        /// true with Yes becomes false, and afterSettingChangeAction receives true, the old value.
        /// No logs the cancellation. Both answers then clear the popup. The read of the old value
        /// happens before the popup's handler, outside its try block.
        /// </summary>
        internal void BoolSettingChangingConfirmation(string settingName, string disableConfirmationText,
            string enableConfirmationText, Action<bool> afterSettingChangeAction)
        {
            var oldValue = configViewModel.GetBoolPropertyValue(settingName);
            PopupContent = new YesNoMessageViewModel(UIResources.Confirmation,
                oldValue ? disableConfirmationText : enableConfirmationText,
                (result) =>
                {
                    // One try covers both answers, so any failure replaces the confirmation popup
                    // with an error popup showing the exception message.
                    try
                    {
                        if (result)
                        {
                            // The value is inverted before the follow-up action runs; if the
                            // action then fails, the inversion stays in place.
                            configViewModel.InvertBoolProperty(settingName);
                            try
                            {
                                // The follow-up action may be null, in which case only the
                                // inversion happens.
                                afterSettingChangeAction?.Invoke(oldValue);
                            }
                            catch (Exception actionEx)
                            {
                                PluginButtonPressLogger.LogSettingActionFailed(settingName, actionEx);
                                // Rethrown after logging so the outer catch shows the error popup;
                                // the popup is then not simply cleared.
                                throw;
                            }
                        }
                        else
                        {
                            PluginButtonPressLogger.LogSettingChangeCancelled(settingName);
                        }

                        // Reached only when no exception occurred.
                        PopupContent = null;
                    }
                    catch (Exception ex)
                    {
                        PopupContent = new OkMessageViewModel(UIResources.Error, ex.Message, () => PopupContent = null);
                    }
                });
        }

        /// <summary>
        /// Maps a resource key name to its localized text. The keys come in pairs: a text for
        /// enabling a setting and a matching Not or Cancel text for disabling it. Matching is exact
        /// and case-sensitive, and an unknown name throws ArgumentException.
        /// </summary>
        internal static string GetResourceString(string resourceName)
        {
            return resourceName switch
            {
                "ConfirmationChangeIsAutoSyncNomenclature" =>
                    UIResources.ConfirmationChangeIsAutoSyncNomenclature,
                "ConfirmationChangeIsShowProductsWithoutDishes" =>
                    UIResources.ConfirmationChangeIsShowProductsWithoutDishes,
                "ConfirmationChangeIsUseStrongAlcohol" =>
                    UIResources.ConfirmationChangeIsUseStrongAlcohol,
                "ConfirmationChangeIsUseDraughtBeer" =>
                    UIResources.ConfirmationChangeIsUseDraughtBeer,
                "ConfirmationChangeIsUsePackedBeer" =>
                    UIResources.ConfirmationChangeIsUsePackedBeer,
                "ConfirmationChangeIsUseCateringMark" =>
                    UIResources.ConfirmationChangeIsUseCateringMark,
                "ConfirmationChangeIsSendPackedBeerEgaisWriteOffActs" =>
                    UIResources.ConfirmationChangeIsSendPackedBeerEgaisWriteOffActs,
                "ConfirmationChangeIsSendKegBeerEgaisWriteOffActs" =>
                    UIResources.ConfirmationChangeIsSendKegBeerEgaisWriteOffActs,
                "ConfirmationChangeIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak" =>
                    UIResources.ConfirmationChangeIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                "ConfirmationChangeUseVersionWithLoadTTK" =>
                    UIResources.ConfirmationChangeUseVersionWithLoadTTK,
                "ConfirmationChangeIsUseKegExpirationToChestnyZnak" =>
                    UIResources.ConfirmationChangeIsUseKegExpirationToChestnyZnak,
                "ConfirmationChangeIsDiscountUseForRounding" =>
                    UIResources.ConfirmationChangeIsDiscountUseForRounding,
                "ConfirmationChangeIsUseDirectOsuDocumentSubmission" =>
                    UIResources.ConfirmationChangeIsUseDirectOsuDocumentSubmission,
                "ConfirmationChangeIsUseBeerSettingsInCommonMark" =>
                    UIResources.ConfirmationChangeIsUseBeerSettingsInCommonMark,
                "UseStrongAlcoholSaleByTime" =>
                    UIResources.UseStrongAlcoholSaleByTime,
                "ConfirmationChangeIsCocktailsByTechCard" =>
                    UIResources.ConfirmationChangeIsCocktailsByTechCard,
                "UseCheckExciseStampActivityInUtm" =>
                    UIResources.UseCheckExciseStampActivityInUtm,
                "UseCheckVolumeNotification" =>
                    UIResources.UseCheckVolumeNotification,
                "ConfirmationChangeIsNotAutoSyncNomenclature" =>
                    UIResources.ConfirmationChangeIsNotAutoSyncNomenclature,
                "ConfirmationChangeIsNotShowProductsWithoutDishes" =>
                    UIResources.ConfirmationChangeIsNotShowProductsWithoutDishes,
                "ConfirmationChangeIsNotUseStrongAlcohol" =>
                    UIResources.ConfirmationChangeIsNotUseStrongAlcohol,
                "ConfirmationChangeIsNotUseDraughtBeer" =>
                    UIResources.ConfirmationChangeIsNotUseDraughtBeer,
                "ConfirmationChangeIsNotUsePackedBeer" =>
                    UIResources.ConfirmationChangeIsNotUsePackedBeer,
                "ConfirmationChangeIsNotUseCateringMark" =>
                    UIResources.ConfirmationChangeIsNotUseCateringMark,
                "ConfirmationChangeIsNotSendPackedBeerEgaisWriteOffActs" =>
                    UIResources.ConfirmationChangeIsNotSendPackedBeerEgaisWriteOffActs,
                "ConfirmationChangeIsNotSendKegBeerEgaisWriteOffActs" =>
                    UIResources.ConfirmationChangeIsNotSendKegBeerEgaisWriteOffActs,
                "ConfirmationChangeIsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak" =>
                    UIResources.ConfirmationChangeIsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
                "ConfirmationChangeIsNotUseKegExpirationToChestnyZnak" =>
                    UIResources.ConfirmationChangeIsNotUseKegExpirationToChestnyZnak,
                "ConfirmationChangeIsDiscountNotUseForRounding" =>
                    UIResources.ConfirmationChangeIsDiscountNotUseForRounding,
                "ConfirmationChangeIsNotUseDirectOsuDocumentSubmission" =>
                    UIResources.ConfirmationChangeIsNotUseDirectOsuDocumentSubmission,
                "ConfirmationChangeIsNotUseBeerSettingsInCommonMark" =>
                    UIResources.ConfirmationChangeIsNotUseBeerSettingsInCommonMark,
                "CancelStrongAlcoholSaleByTime" =>
                    UIResources.CancelStrongAlcoholSaleByTime,
                "ConfirmationChangeIsCocktailsByInventarisation" =>
                    UIResources.ConfirmationChangeIsCocktailsByInventarisation,
                "CancelCheckExciseStampActivityInUtm" =>
                    UIResources.CancelCheckExciseStampActivityInUtm,
                "CancelCheckVolumeNotification" =>
                    UIResources.CancelCheckVolumeNotification,
                _ => throw new ArgumentException($"Неизвестное имя ресурса: {resourceName}")
            };
        }
    }
}
