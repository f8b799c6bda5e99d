using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol
{
    /// <summary>
    /// ViewModel для страницы настроек блокировщика крепкого алкоголя по времени.
    /// </summary>
    public interface IStrongAlcoholTimeSettingsViewModel : IContentSettingsViewModelBase<IStrongAlcoholTimeSettingsViewModel>, IContentViewModelBase<IStrongAlcoholTimeSettingsViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение для измененных настроек плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда страницы настроек блокировщика крепкого алкоголя по времени (Блокировать продажу алкоголя по времени).
        /// </summary>
        ICommand ChangeNeedStrongAlcoholSaleByTimeControlCommand { get; }

        /// <summary>
        /// Команда страницы настроек блокировщика крепкого алкоголя по времени (Задать временной интервал продажи).
        /// </summary>
        ICommand SetStrongAlcoholSaleTimeIntervalCommand { get; }

        /// <summary>
        /// Команда страницы настроек блокировщика крепкого алкоголя по времени (Установить время оповещения).
        /// </summary>
        ICommand SetNotificationTimeCommand { get; }

        /// <summary>
        /// Команда страницы настроек блокировщика крепкого алкоголя по времени (Установить периодичность отображения оповещения).
        /// </summary>
        ICommand SetNotificationDisplayPeriodicityCommand { get; }
    }
}
