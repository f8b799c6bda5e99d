using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.StrongAlcohol
{
    /// <summary>
    /// Интерфейс ViewModel окна отображения текущих настроек вкладки крепкого алкоголя.
    /// </summary>
    public interface IStrongAlcoholTabSettingsInfoViewModel : ISettingsInfoViewModel<IStrongAlcoholSettingsViewModel>, IWindowViewModelBase<IStrongAlcoholTabSettingsInfoViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        ICommand CloseCommand { get; }
    }
}
