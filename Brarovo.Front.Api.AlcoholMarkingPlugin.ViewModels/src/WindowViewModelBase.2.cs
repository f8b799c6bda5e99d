using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// Базовый класс для всех ViewModel для окон
    /// </summary>
    /// <typeparam name="T">Тип модели</typeparam>
    public abstract class WindowViewModelBase<T> : BaseWindowViewModelBase, IWindowViewModelBase<T>
        where T : IWindowViewModelBase<T>
    {
        /// <summary>
        /// Заголовок окна
        /// </summary>
        public abstract string Title { get; set; }

        protected WindowViewModelBase()
        {
            // Registers the runtime type against T once per type; later instances hit the existing
            // entry and change nothing.
            ContainerService.Instance
                .Resolve<IViewModelInterfaceResolver>()
                // ReSharper disable once VirtualMemberCallInConstructor
                .Register(GetType(), typeof(T));
        }

        /// <summary>
        /// Опрделяет текущую вкладку окна
        /// </summary>
        private object popupContent;

        /// <summary>
        /// Опрделяет прошлую вкладку окна
        /// </summary>
        private object previousPopupContent;

        /// <summary>
        /// Опрделяет главную вкладку окна
        /// </summary>
        private object mainPopupContent;

        /// <summary>
        /// Свойство возвращающее вкладку окна
        /// </summary>
        public object PopupContent
        {
            get { return popupContent; }
            protected set
            {
                if (Equals(value, popupContent)) return;
                // Only one step of history is kept, so going back twice returns to where you were,
                // not further.
                previousPopupContent = popupContent;
                popupContent = value;
                RaisePropertyChanged(nameof(PopupContent));
            }
        }

        /// <summary>
        /// Назначить текущую вкладку окна предыдущей
        /// </summary>
        public void GoToPreviousContent()
        {
            // Going back also goes through the setter, so the current content becomes the new
            // previous one.
            this.PopupContent = previousPopupContent;
        }

        /// <summary>
        /// Проверка на отсутствие прошлой вкладки окна
        /// </summary>
        /// <returns>true, если предыдущей вкладки нет</returns>
        public bool IsPreviousMainContent()
        {
            // True only before any content change or when the last change started from null.
            return previousPopupContent == null;
        }

        /// <summary>
        /// Указать главную вкладку окна
        /// </summary>
        /// <param name="content"></param>
        public void SetMainPopupContent(object content = null)
        {
            // With no argument, whatever is showing now becomes the main content, and that may be
            // null.
            mainPopupContent = content ?? PopupContent;
        }

        /// <summary>
        /// Перейти к главной вкладке окна
        /// </summary>
        public void GotoMainPopupContent()
        {
            PopupContent = mainPopupContent;
        }
    }
}
