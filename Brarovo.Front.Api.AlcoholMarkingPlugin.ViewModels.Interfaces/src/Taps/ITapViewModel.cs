using System;
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps
{
    /// <summary>
    /// Интерфейс ViewModel для крана из окна отображения информации о кранах.
    /// </summary>
    public interface ITapViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Guid identity of the tap, kept apart from the display Name. The three time values below
        /// are nullable, so bindings and consumers must handle a missing value.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Имя крана
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Продукт, назначенный на кран
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Код маркировки продукта
        /// </summary>
        string CommodityMark { get; }

        /// <summary>
        /// Время проверки кода маркировки на доступность
        /// </summary>
        DateTime? DateTime { get; }

        /// <summary>
        /// Срок годности на продукт
        /// </summary>
        DateTime? Expiration { get; }

        /// <summary>
        /// Время последнего запроса
        /// </summary>
        DateTime? RequestDateTime { get; }

        /// <summary>
        /// Статус последнего документа
        /// </summary>
        string DocumentStatus { get; }

        /// <summary>
        /// Обработанный результат статуса последнего документа
        /// </summary>
        string DocumentDescription { get; }
    }
}
