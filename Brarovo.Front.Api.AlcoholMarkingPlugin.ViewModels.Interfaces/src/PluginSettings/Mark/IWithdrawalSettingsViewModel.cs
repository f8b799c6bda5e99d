using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PluginSettings.Mark
{
    /// <summary>
    /// Интерфейс для взаимодействия с Представлением окна с вывода из оборота пива
    /// </summary>
    public interface IWithdrawalSettingsViewModel : IContentSettingsViewModelBase<IWithdrawalSettingsViewModel>
    {
        /// <summary>
        /// Команда для перехода к Выводу из оборота для не разливного пива
        /// </summary>
        ICommand WithdrawalCommand { get; }

        /// <summary>
        /// Команда для показа окна с информацией об документах вывода из оборота
        /// </summary>
        ICommand ShowWithdrawalDocumentsCommand { get; }
    }
}
