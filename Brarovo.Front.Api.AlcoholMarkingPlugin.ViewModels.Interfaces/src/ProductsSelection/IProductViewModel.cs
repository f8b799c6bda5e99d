using System;
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection
{
    /// <summary>
    /// Интерфейс ViewModel для продукта из окна выбора продуктов.
    /// </summary>
    public interface IProductViewModel : INotifyPropertyChanged
    {
        Guid ProductId { get; }

        string ArtCode { get; }

        string ProductName { get; }

        /// <summary>
        /// Nullable, so consumers must handle a product with no expiration value.
        /// </summary>
        long? Expiration { get; }

        /// <summary>
        /// The only writable member of the product contract, so the selection window changes state
        /// through this flag.
        /// </summary>
        bool IsAlcoholInUse { get; set; }
    }
}
