using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings
{
    /// <summary>
    /// Базовая модель представления настроек модуля
    /// </summary>
    /// <typeparam name="T">Модель представления, которые могут быть установлены в ConfiguratorStateManager</typeparam>
    public abstract class ContentSettingsViewModelBase<T> : ContentViewModelBase<T>, IContentSettingsViewModelBase<T>
        where T : IContentViewModelBase<T>
    {
        private readonly Action<string, string, string, Action<bool>> changeBoolSettingAction;

        /// <inheritdoc/>
        protected ContentSettingsViewModelBase(Action<string, string, string, Action<bool>> changeBoolSettingAction)
        {
            this.changeBoolSettingAction = changeBoolSettingAction;
            // Commands bound from the view pass no follow-up action. Derived classes call
            // ChangeSettingValueMethod directly to supply one.
            ChangeSettingValueCommand = new Command<string>(parameters => ChangeSettingValueMethod(parameters, null));
        }

        /// <inheritdoc/>
        public ICommand ChangeSettingValueCommand { get; }

        /// <inheritdoc/>
        protected static void InvokeSettingsOperation(Action<SettingsAndOperationsEnum?> closeAction,
            SettingsAndOperationsEnum operation, string buttonTitle)
        {
            // The press is logged before closeAction runs, so it is recorded even if closing
            // throws.
            PluginButtonPressLogger.LogPressedButton(buttonTitle);
            closeAction(operation);
        }

        /// <summary>
        ///  Метод для изменения настроек в плагине
        /// </summary>
        /// <param name="parameters">Параметры для команды их представления по модели plugin.Setting.Boolean.AvailabilityTabAll;Ошибка;Успех.
        /// Разделитель ';', первый параметр:  константа для настройки проверки справочников при старте агента,
        /// второй параметр: ресурсная строка с текстом ошибки который возвращается если метод выполнился неуспешно,
        /// третий параметр: ресурсная строка с текстом успеха который возвращается если метод выполнился успешно</param>
        /// <param name="afterSettingChangeAction">Дополнительный метод, который выполняется в случае успешного изменения значения настройки</param>
        protected void ChangeSettingValueMethod(string parameters, Action<bool> afterSettingChangeAction)
        {
            // Expects "setting;failureKey;successKey". A null string throws, and fewer than three
            // parts throws IndexOutOfRangeException below.
            string[] paramsArray = parameters.Split(';');

            string settingName = paramsArray[0];
            PluginButtonPressLogger.LogPressedSetting(settingName);

            // The failure key comes second and the success key third, matching the documented
            // format.
            string failedOperationMessage = PluginSettingsViewModel.GetResourceString(paramsArray[1]);
            string successOperationMessage = PluginSettingsViewModel.GetResourceString(paramsArray[2]);

            // The delegate takes success before failure, the reverse of their order in the string.
            // Swapping these would show the wrong message.
            changeBoolSettingAction(settingName, successOperationMessage, failedOperationMessage, afterSettingChangeAction);
        }
    }
}
