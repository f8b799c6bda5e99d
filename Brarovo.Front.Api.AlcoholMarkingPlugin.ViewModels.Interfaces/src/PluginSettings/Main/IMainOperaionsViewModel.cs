using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Main
{
    /// <summary>
    /// Интерфейс для представления вкладки главная настроеек плагина
    /// </summary>
    public interface IMainOperaionsViewModel : IContentSettingsViewModelBase<IMainOperaionsViewModel>
    {
        /// <summary>Команда подключения кеги к крану</summary>
        ICommand ConnectingKegToTapCommand { get; }

        /// <summary>Команда открытия окна с информацией о документах для разлива</summary>
        ICommand ShowDraftBeerDocumentsCommand { get; }

        /// <summary>Команда открытия окна информации о кранах</summary>
        ICommand ShowTapInfoCommand { get; }

        /// <summary>Команда открытия окна розлива продукта</summary>
        ICommand OpenForBottlingCommand { get; }

        /// <summary>Команда открытия окна инвентаризации остатков продукции</summary>
        ICommand InventariseLeftOversCommand { get; }

        /// <summary>Команда для перехода к Выводу из оборота для не разливного пива</summary>
        ICommand WithdrawalCommand { get; }

        /// <summary>Команда для показа окна с информацией об документах вывода из оборота</summary>
        ICommand ShowWithdrawalDocumentsCommand { get; }

        /// <summary>Команда для показа окна с информацией о продажах</summary>
        ICommand ShowCommonMarkSalesInfoCommand { get; }
    }
}
