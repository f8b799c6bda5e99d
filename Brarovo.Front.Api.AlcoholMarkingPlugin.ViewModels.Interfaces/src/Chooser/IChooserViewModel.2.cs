using System.Collections.Generic;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser
{
    /// <summary>
    /// Интерфейс для реализации Представления для окна выбора
    /// </summary>
    public interface IChooserViewModel : IWindowViewModelBase<IChooserViewModel>, ISearchViewModel
    {
        /// <summary>
        /// Выбираемые элементы
        /// </summary>
        IReadOnlyList<IChooserItemViewModel> Items { get; }

        /// <summary>
        /// Команда для выбора элемента окна выбора
        /// </summary>
        ICommand SelectCommand { get; }

        /// <summary>
        /// Команда для сохранения результата окна выбора
        /// </summary>
        ICommand SaveResultCommand { get; }

        /// <summary>
        /// Команда закрытия окна выбора
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// Получение результата селектора
        /// </summary>
        object Result { get; }

        /// <summary>
        /// Фильтр по группе
        /// </summary>
        GroupFilter GroupFilter { get; }
    }
}
