namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings
{
    /// <summary>
    /// Интерфейс ViewModel окна отображения текущих настроек плагина.
    /// </summary>
    public interface ISettingsInfoViewModel<T>
    {
        /// <summary>
        /// Текущие настройки плагина
        /// </summary>
        T Settings { get; }
    }
}
