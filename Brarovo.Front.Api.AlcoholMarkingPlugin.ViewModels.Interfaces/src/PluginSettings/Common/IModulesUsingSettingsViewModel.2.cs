namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Common
{
    /// <summary>
    /// Интерфейс для представления окна с настройками использования модулей
    /// </summary>
    public interface IModulesUsingSettingsViewModel : IContentSettingsViewModelBase<IModulesUsingSettingsViewModel>
    {
        /// <summary>
        /// Обработанные настройки плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }
    }
}
