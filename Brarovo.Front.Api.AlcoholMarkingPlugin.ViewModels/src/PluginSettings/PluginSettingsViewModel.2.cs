/*
 * Drives the plugin settings window, which has four tabbed areas (mark, light alcohol, common,
 * strong alcohol), each showing one current subtab view model. The stored config is read once into
 * a shared ConfigViewModel, and most subtabs are built on that same instance, so their edits land
 * in one place. Every subtab gets BoolSettingChangingConfirmation for yes/no toggles, and most
 * also get a callback that sets FunctionToCallAfterCloseWindow, which closes the window. Commands
 * swap subtabs by building new instances. Info commands open popups built from a fresh read of the
 * config service.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.LightAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Main;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.Mark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings.StrongAlcohol;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.DraughtBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.StrongAlcohol;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings
{
    public sealed class PluginSettingsViewModel : WindowViewModelBase<IPluginSettingsViewModel>, IPluginSettingsViewModel
    {
        /// <summary>
        /// Current subtab for each area, typed as object so different view model classes can be
        /// swapped in behind one bound property.
        /// </summary>
        private object markViewModel;
        private object lightAlcoholViewModel;
        private object commonSettingsViewModel;
        private object strongAlcoholViewModel;
        /// <summary>
        /// Resolved from the container on first use, which happens inside the constructor.
        /// </summary>
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        /// <summary>
        /// Passed by reference to most subtabs, so a toggle made in one subtab is seen by any other
        /// that holds it, and UpdateSettings refreshes them all.
        /// </summary>
        private readonly ConfigViewModel сonfigViewModel;
        
        public override string Title { get; set; } = UIResources.AlcoholMarkingPluginSettings;

        public PluginSettingsViewModel()
        {
            // Must run before InitializeDefaultSelectedSubtabs, which passes this field straight
            // into three subtab constructors.
            сonfigViewModel = configService.Value.GetConfig().ToConfigViewModel();
            // Built once and never replaced; unlike the other areas it has no command that swaps
            // it.
            MainOperationsViewModel = new MainOperaionsViewModel(BoolSettingChangingConfirmation, r =>
            {
                FunctionToCallAfterCloseWindow = r;
            });
            CreateMarkCommands();
            CreateLightAlcoholCommands();
            CreateCommonSettingsCommands();
            CreateStrongAlcoholCommands();
            // Uses the same classes the first command of the mark, light alcohol and strong
            // alcohol groups creates, and the nomenclature class for the common group.
            InitializeDefaultSelectedSubtabs();
            // CloseBaseWindowAction comes from the base class and is read only when the command
            // runs.
            CloseWindowCommand = new Command(() => CloseBaseWindowAction.Invoke());
        }

        private void InitializeDefaultSelectedSubtabs()
        {
            // Each close callback just stores the value; the FunctionToCallAfterCloseWindow setter
            // does the closing when it is non-null.
            MarkViewModel = new WithdrawalSettingsViewModel(BoolSettingChangingConfirmation, r =>
            {
                FunctionToCallAfterCloseWindow = r;
            });

            LightAlcoholViewModel = new PackedBeerAlcoholSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
            {
                FunctionToCallAfterCloseWindow = r;
            });
            
            StrongAlcoholViewModel = new StrongAlcoholOperationsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
            {
                FunctionToCallAfterCloseWindow = r;
            });
            
            CommonSettingsViewModel = new NomenclatureSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
            {
                FunctionToCallAfterCloseWindow = r;
            });
        }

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
        public ICommand CloseWindowCommand { get; }
        
        private void CreateStrongAlcoholCommands()
        {
            // Every execution builds a fresh view model instead of reusing the previous one, so
            // any state held only in the subtab itself is dropped on each switch.
            StrongAlcoholOperationsCommand = new Command(() =>
            {
                StrongAlcoholViewModel = new StrongAlcoholOperationsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            StrongAlcoholTimeSettingsCommand = new Command(() =>
            {
                StrongAlcoholViewModel = new StrongAlcoholTimeSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            StrongAlcoholCommonSettingsCommand = new Command(() =>
            {
                StrongAlcoholViewModel = new StrongAlcoholCommonSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            // The popup data comes from a new GetConfig call, not from the shared ConfigViewModel,
            // and its close action clears PopupContent.
            StrongAlcoholInfoCommand = new Command(() => PopupContent = new StrongAlcoholTabSettingsInfoViewModel(configService.Value.GetConfig().ToStrongAlcoholViewModel(), () => PopupContent = null));
        }
        private void CreateCommonSettingsCommands()
        {
            NomenclatureSettingsCommand = new Command(() =>
            {
                CommonSettingsViewModel = new NomenclatureSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            // No close callback is passed here, so this subtab has no way to set
            // FunctionToCallAfterCloseWindow through this window.
            ModulesUsingSettingsCommand = new Command(() => CommonSettingsViewModel = new ModulesUsingSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation));
        }

        private void CreateLightAlcoholCommands()
        {
            PackedBeerAlcoholSettingsCommand = new Command(() =>
            {
                LightAlcoholViewModel = new PackedBeerAlcoholSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            DraughtBeerSettingsCommand = new Command(() =>
            {
                LightAlcoholViewModel = new DraughtBeerSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            LightAlcoholSettingsCommand = new Command(() =>
            {
                LightAlcoholViewModel = new LightAlcoholSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });
            LightAlcoholSettingsInfoCommand = new Command(() =>
                PopupContent = new DraughtBeerTabSettingsInfoViewModel(configService.Value.GetConfig().ToDraughtBeerViewModel(сonfigViewModel.DiscountForRoundingId.HasValue ? PluginContext.Operations.TryGetDiscountTypeById(сonfigViewModel.DiscountForRoundingId.Value)?.Name : null), () => PopupContent = null));
        }

        private void CreateMarkCommands()
        {
            WithdrawalSettingsCommand = new Command(() =>
            {
                MarkViewModel = new WithdrawalSettingsViewModel(BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });

            MarkSettingsCommand = new Command(() =>
            {
                MarkViewModel = new MarkSettingsViewModel(сonfigViewModel, BoolSettingChangingConfirmation, r =>
                {
                    FunctionToCallAfterCloseWindow = r;
                });
            });

            MarkSettingsInfoCommand = new Command(() =>
                PopupContent = new CommonMarkTabSettingsInfoViewModel(configService.Value.GetConfig().ToCommonMarkViewModel(), () => PopupContent = null));
        }

        /// <summary>
        /// Only the shared view model is updated; info popups still read from the config service.
        /// </summary>
        public void UpdateSettings(Config newSettings) => сonfigViewModel.Update(newSettings);

        /// <summary>
        /// Setting any non-null value stores it and closes the window at once, and the value stays
        /// readable afterwards; setting null only stores it.
        /// </summary>
        public SettingsAndOperationsEnum? FunctionToCallAfterCloseWindow
        {
            get => functionToCallAfterCloseWindow;
            set
            {
                functionToCallAfterCloseWindow = value;
                if(value.HasValue)
                    CloseBaseWindowAction.Invoke();
            }
        }

        private SettingsAndOperationsEnum? functionToCallAfterCloseWindow;

        public object MainOperationsViewModel { get; }

        private int selectedTabIndex;
        
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // Skips the PropertyChanged notification when the index is unchanged; the same
                // guard is repeated in each subtab property below.
                if (Equals(value, selectedTabIndex))
                {
                    return;
                }

                selectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public object MarkViewModel
        {
            get => markViewModel;
            set
            {
                // Uses Equals rather than ==, so a view model class that overrides Equals can
                // suppress the update even when a new instance is assigned.
                if (Equals(value, markViewModel))
                {
                    return;
                }

                markViewModel = value;
                RaisePropertyChanged(nameof(MarkViewModel));
            }
        }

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
        /// Asks for confirmation before flipping the named boolean on the shared config view model.
        /// If the property is currently true it shows disableConfirmationText, otherwise
        /// enableConfirmationText. For example, with a setting at false, answering yes sets it to
        /// true and then calls the follow-up action with false. Answering no changes nothing.
        /// </summary>
        private void BoolSettingChangingConfirmation(string settingName, string disableConfirmationText, string enableConfirmationText, Action<bool> afterSettingChangeAction = null)
        {
            // The current value is read by name through reflection, so settingName must match a
            // bool property of ConfigViewModel.
            var oldValue = ReflectionHelper.GetBoolPropertyValue(сonfigViewModel, settingName);
            PopupContent = new Message.YesNoMessageViewModel(UIResources.Confirmation, oldValue ? disableConfirmationText : enableConfirmationText,
                result =>
                {
                    try
                    {
                        if (result)
                        {
                            // The invert happens before the follow-up action, so that action sees
                            // the new value on the config and receives the old one as its
                            // argument.
                            ReflectionHelper.InvertBoolProperty(сonfigViewModel, settingName);
                            afterSettingChangeAction?.Invoke(oldValue);
                        }
                        // Clears the popup after both yes and no, but only when neither the invert
                        // nor the follow-up action threw.
                        PopupContent = null;
                    }
                    catch(Exception e)
                    {
                        // An exception from the invert or the follow-up replaces the question with
                        // an error message whose OK button clears the popup.
                        PopupContent = new Message.OkMessageViewModel(UIResources.Error, e.Message, () => PopupContent = null);
                    }
                });
        }
    }
}
