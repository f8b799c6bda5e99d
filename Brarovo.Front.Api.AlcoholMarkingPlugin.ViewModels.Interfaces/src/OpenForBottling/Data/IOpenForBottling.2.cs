using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling.Data
{
    /// <summary>
    /// Интерфейс для представления модели для окна "Розлив" 
    /// </summary>
    public interface IOpenForBottling
    {
        /// <summary>
        /// ID продукта
        /// </summary>
        Guid ProductId { get; set; }

        /// <summary>
        /// Название продукта
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        /// Акцизные марки
        /// </summary>
        List<string> ExciseStamps { get; set; }

        /// <summary>
        /// EAN
        /// </summary>
        string Ean { get; set; }

        /// <summary>
        /// Первичный объем
        /// </summary>
        int Volume { get; set; }

        /// <summary>
        /// Объем в уже созданных заказах
        /// </summary>
        int VolumeInOpenedOrders { get; set; }

        /// <summary>
        /// Доступный объем
        /// </summary>
        long AvailableVolume { get; set; }

        /// <summary>
        /// Количество отсканированных акцизных марок
        /// </summary>
        int ScannedMarksCount { get; set; }
    }
}
