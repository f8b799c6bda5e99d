using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Amounts
{
    /// <summary>
    /// Интерфейс для ViewModel для отображения информации об остатках
    /// </summary>
    public interface IAmountViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Значение остатка
        /// </summary>
        decimal Value { get; }
    }
}
