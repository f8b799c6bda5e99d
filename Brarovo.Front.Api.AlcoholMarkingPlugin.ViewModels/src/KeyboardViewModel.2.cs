using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// ViewModel для окна ввода данных через клавиатуру
    /// </summary>
    public sealed class KeyboardViewModel : WindowViewModelBase<IKeyboardViewModel>, IKeyboardViewModel
    {
        /// <summary>
        /// closeAction receives the entered text on save or null on cancel; a null title falls back
        /// to the localized input caption.
        /// </summary>
        public KeyboardViewModel(Action<string> closeAction, string defaultValue = "", string title = null)
        {
            CloseAction = closeAction;

            Input = defaultValue;
            Title = title ?? UIResources.Input;
            SaveChangesCommand = new Command(SaveChanges);
            // Cancel uses the constructor argument rather than CloseAction, so reassigning
            // CloseAction later does not change what cancel calls.
            CloseCommand = new Command(() => { closeAction.Invoke(null); });
        }

        /// <summary>
        /// Действие , которое должна выполнить модель при закрытии
        /// </summary>
        public Action<string> CloseAction { get; set; }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public sealed override string Title { get; set; }

        /// <summary>
        /// Результат ввода
        /// </summary>
        public string Result { get; set; }

        private string input;

        /// <summary>
        /// Вводимое значение
        /// </summary>
        public string Input
        {
            get { return input; }
            set
            {
                // Equals on strings compares by value, so setting the same text raises no change
                // notification.
                if (Equals(value, input)) return;
                input = value;
                RaisePropertyChanged(nameof(Input));
            }
        }

        /// <summary>
        /// Команда завершения ввода и сохранения данных
        /// </summary>
        public ICommand SaveChangesCommand { get; }

        /// <summary>
        /// Команда завершения ввода без сохранения данных
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Result is set before the callback runs, so the callback can read Result as well as the
        /// argument.
        /// </summary>
        private void SaveChanges()
        {
            Result = Input;
            CloseAction.Invoke(Result);
        }
    }
}
