using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol
{
    /// <summary>
    /// ViewModel для страницы выполнения операций для крепкого алкоголя.
    /// </summary>
    public interface IStrongAlcoholOperationsViewModel : IContentSettingsViewModelBase<IStrongAlcoholOperationsViewModel>, IContentViewModelBase<IStrongAlcoholOperationsViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение для измененных настроек плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда для страницы выполнения операций для крепкого алкоголя (Открыть для разливки).
        /// </summary>
        ICommand OpenForBottlingCommand { get; }

        /// <summary>
        /// Команда для страницы выполнения операций для крепкого алкоголя (Инвентаризировать остатки).
        /// </summary>
        ICommand InventariseLeftOversCommand { get; }

        /// <summary>
        /// Команда для страницы выполнения операций для крепкого алкоголя (Изменить объем по акцизной марке).
        /// </summary>
        ICommand ChangeExciseStampVolumeCommand { get; }
    }
}
