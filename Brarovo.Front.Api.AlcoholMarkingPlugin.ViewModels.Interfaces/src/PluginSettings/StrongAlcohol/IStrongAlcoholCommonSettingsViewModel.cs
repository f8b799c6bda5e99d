using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Navigation.Interfaces.ContentView;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.StrongAlcohol
{
    /// <summary>
    /// ViewModel для страницы общих настроек крепкого алкоголя
    /// </summary>
    public interface IStrongAlcoholCommonSettingsViewModel : IContentSettingsViewModelBase<IStrongAlcoholCommonSettingsViewModel>, IContentViewModelBase<IStrongAlcoholCommonSettingsViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Сообщение для измененных настроек плагина
        /// </summary>
        IConfigViewModel ChangedConfig { get; }

        /// <summary>
        /// Команда для страницы общих настроек крепкого алкоголя (Отобрать продукцию)
        /// </summary>
        ICommand NomenclatureCommand { get; }

        /// <summary>
        /// Команда для страницы общих настроек крепкого алкоголя (Задать ФСРАР ИД ресторана)
        /// </summary>
        ICommand SetFsrarIdCommand { get; }

        /// <summary>
        /// Команда для страницы общих настроек крепкого алкоголя (Задать адрес УТМ)
        /// </summary>
        ICommand SetUtmAddressCommand { get; }

        /// <summary>
        /// Команда для страницы общих настроек крепкого алкоголя (Периодичность оповещений об объеме)
        /// </summary>
        ICommand SetVolumeNotificationPeriodicityInMinutesCommand { get; }

        /// <summary>
        /// Команда для страницы общих настроек крепкого алкоголя (Кассы для оповещений об объеме)
        /// </summary>
        ICommand ConfigureNotificationTerminalsCommand { get; }
    }
}
