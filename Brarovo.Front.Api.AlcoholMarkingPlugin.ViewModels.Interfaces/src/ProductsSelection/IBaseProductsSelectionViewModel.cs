using System.Collections.Generic;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection
{
    /// <summary>
    /// Интерфейс базовой ViewModel для окна выбора продуктов.
    /// </summary>
    public interface IBaseProductsSelectionViewModel<out T>
    {
        /// <summary>
        /// Products shown in the selection window. T is covariant (out), so a list of a derived
        /// product view model can be used where a base type is expected.
        /// </summary>
        IReadOnlyList<T> Products { get; }

        /// <summary>
        /// Команда сохранения изменений
        /// </summary>
        ICommand SaveChangesCommand { get; }

        /// <summary>
        /// Флаг отнесения всех выбранных продуктов к алкоголю в кегах
        /// </summary>
        bool? SetAllProductsToAlcoholKeg { get; set; }
    }
}
