using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings
{
    /// <summary>
    /// Интерфейс представления содержимого окна "Настройки" с командой обработки изменения значения настройки
    /// </summary>
    /// <typeparam name="T">Тип ViewModels-представления элемента содержимого окна</typeparam>
    public interface IContentSettingsViewModelBase<T> : IContentViewModelBase<T>
        where T : IContentViewModelBase<T>
    {
        /// <summary>
        /// Команда обработки события изменения значения настройки
        /// </summary>
        ICommand ChangeSettingValueCommand { get; }
    }
}
