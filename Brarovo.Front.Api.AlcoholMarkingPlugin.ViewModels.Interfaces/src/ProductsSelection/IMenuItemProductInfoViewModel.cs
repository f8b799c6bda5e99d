using System;
using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection
{
    /// <summary>
    /// Интерфейс ViewModel для продукта из окна выбора продуктов.
    /// </summary>
    public interface IMenuItemProductInfoViewModel : IProductViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Guid of this menu item, kept separate from the ProductId inherited from
        /// IProductViewModel.
        /// </summary>
        Guid Id { get; }

        decimal Volume { get; }

        string Comment { get; }

        /// <summary>
        /// Read-only flag; the selection window cannot change it through this interface.
        /// </summary>
        bool IsProduct { get; }
    }
}
