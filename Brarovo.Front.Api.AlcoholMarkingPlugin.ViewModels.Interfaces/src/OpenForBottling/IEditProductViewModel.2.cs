using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling
{
    /// <summary>
    /// Интерфейс для просмотра товара в списке "Розлив"
    /// </summary>
    public interface IEditProductViewModel : IWindowViewModelBase<IEditProductViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// ID продукта
        /// </summary>
        Guid ProductId { get; }

        /// <summary>
        /// Название продукта
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Объем
        /// </summary>
        int Volume { get; }

        /// <summary>
        /// Редактируется ли акцизная марка
        /// </summary>
        bool IsExciseStampEditing { get; }

        /// <summary>
        /// Команда для сохранения изменений
        /// </summary>
        ICommand ApproveCommand { get; }

        /// <summary>
        /// Команда для удаления выбранной акцизной марки
        /// </summary>
        ICommand DeleteExciseStampCommand { get; }

        /// <summary>
        /// Команда для отмены изменений
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Команда для выбора продукта.
        /// </summary>
        ICommand ChangeProductCommand { get; }

        /// <summary>
        /// Команда для выбора объема продукта.
        /// </summary>
        ICommand ChangeVolumeCommand { get; }
    }
}
