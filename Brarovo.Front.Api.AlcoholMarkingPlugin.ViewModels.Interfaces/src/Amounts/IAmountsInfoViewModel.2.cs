using System.Collections.Generic;
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts
{
    /// <summary>
    /// Интерфейс для ViewModel для отображения информации об остатках
    /// </summary>
    public interface IAmountsInfoViewModel : IWindowViewModelBase<IAmountsInfoViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Остатки
        /// </summary>
        IReadOnlyList<IAmountViewModel> Amounts { get; }
    }
}
