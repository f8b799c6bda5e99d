/*
 * Gives each settings subtab a way to toggle a boolean setting from one string command parameter.
 * The view binds to ChangeSettingValueCommand, and the parameter is split into a setting name and
 * two resource keys. The keys are resolved to localized texts, and the whole request is handed to
 * the callback the owning window supplied. This base keeps no setting values and shows no
 * confirmation itself.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings
{
    public abstract class ContentSettingsViewModelBase<T> : ContentViewModelBase<T>, IContentSettingsViewModelBase<T>
        where T : Interfaces.IContentViewModelBase<T>
    {
        /// <summary>
        /// Callback from the owning window that takes the setting name, two confirmation texts and
        /// an optional follow-up action.
        /// </summary>
        private readonly Action<string, string, string, Action<bool>> changeBoolSettingAction;

        protected ContentSettingsViewModelBase(Action<string, string, string, Action<bool>> changeBoolSettingAction)
        {
            this.changeBoolSettingAction = changeBoolSettingAction;
            // The bound command always passes a null follow-up action; only derived classes
            // calling ChangeSettingValueMethod directly can supply one.
            ChangeSettingValueCommand = new Command<string>(parameters => ChangeSettingValueMethod(parameters));
        }

        public ICommand ChangeSettingValueCommand { get; }
        protected void ChangeSettingValueMethod(string parameters, Action<bool> afterSettingChangeAction = null)
        {
            // The parameter needs at least three ';'-separated parts, e.g. "X;A;B" gives setting X
            // with A and B looked up as static string properties of UIResources; fewer parts throw
            // IndexOutOfRangeException, and a null parameter throws before splitting.
            var splittedParameters = parameters.Split(';');
            var settingName = splittedParameters[0];
            var disableConfirmationText = ReflectionHelper.GetStaticStringProperty(typeof(UIResources), splittedParameters[1]);
            var enableConfirmationText = ReflectionHelper.GetStaticStringProperty(typeof(UIResources), splittedParameters[2]);
            changeBoolSettingAction.Invoke(settingName, enableConfirmationText, disableConfirmationText, afterSettingChangeAction);
        }
    }
}
