/*
 * Writes Info and Error log lines for presses of plugin buttons and settings. Every method gets
 * its logger through LogFactory, which tests may replace and ResetLogFactory restores; a null
 * logger makes the call do nothing. LogPressedSetting first looks the setting name up in the UI
 * resources and logs the translated text, or the raw name when no translation comes back.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public static class PluginButtonPressLogger
    {
        // Для тестов
        internal static Func<ILogAlcoholMarkingPlugin> LogFactory { get; set; } = CreateDefaultLogFactory;

        internal static void ResetLogFactory() => LogFactory = CreateDefaultLogFactory;

        /// <summary>
        /// Resolve runs on every log call and nothing is cached here, so the logger in use is
        /// whatever the shared container holds at that moment.
        /// </summary>
        private static ILogAlcoholMarkingPlugin CreateDefaultLogFactory() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>();

        // Стандартные методы протоколирования для кнопки без учёта её вложенности в иерархию кнопок плагина

        public static void LogPressedButton(string buttonTitle)
        {
            var log = LogFactory();
            log?.Info($"Pressed \"{buttonTitle}\".");
        }

        // Методы для регистрирования нажатия кнопок с типовыми параметрами

        public static void LogSettingChangeCancelled(string settingName)
        {
            var log = LogFactory();
            log?.Info($"{settingName}: cancelled by user, value not changed.");
        }

        public static void LogSettingAction(string message)
        {
            var log = LogFactory();
            log?.Info(message);
        }

        public static void LogSettingActionFailed(string settingName, Exception exception)
        {
            var log = LogFactory();
            log?.Error($"{settingName}: the action after the setting change failed.", exception);
        }

        // Методы для регистрирования нажатия элементов меню настроек плагина

        public static void LogPressedSetting(string settingName)
        {
            string translatedName = null;
            // Any lookup error is swallowed, so a missing or broken resource never stops the press
            // from being logged.
            try
            {
                translatedName = UIResources.ResourceManager.GetString(settingName);
            }
            catch
            {
            }

            // An empty translation counts as missing, so for example a key with no resource entry
            // is logged under its own name.
            LogPressedButton(string.IsNullOrEmpty(translatedName) ? settingName : translatedName);
        }
    }
}
