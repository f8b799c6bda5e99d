using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.DraughtBeer
{
    /// <summary>
    /// Интерфейс ViewModel окна отображения текущих настроек вкладки разливных напитков.
    /// </summary>
    public interface IDraughtBeerTabSettingsInfoViewModel : ISettingsInfoViewModel<IDraughtBeerSettingsViewModel>, IWindowViewModelBase<IDraughtBeerTabSettingsInfoViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        System.Windows.Input.ICommand CloseCommand { get; }
    }
}
