using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark
{
    /// <summary>
    /// Интерфейс ViewModel окна отображения текущих настроек вкладки общей маркировки.
    /// </summary>
    public interface ICommonMarkTabSettingsInfoViewModel : ISettingsInfoViewModel<ICommonMarkSettingsViewModel>, IWindowViewModelBase<ICommonMarkTabSettingsInfoViewModel>, IWindowViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Команда закрытия окна
        /// </summary>
        ICommand CloseCommand { get; }
    }
}
