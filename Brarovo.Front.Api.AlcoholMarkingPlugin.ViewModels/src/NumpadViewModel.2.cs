using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// ViewModel для окна ввода данных через цифровую клавитуру
    /// </summary>
    public sealed class NumpadViewModel : WindowViewModelBase<INumpadViewModel>, INumpadViewModel
    {
        /// <summary>
        /// closeAction gets the number on save and null on cancel; defaultValue seeds Input, and
        /// the title falls back to the localized caption when null.
        /// </summary>
        public NumpadViewModel(Action<decimal?> closeAction,
            bool allowDecimalPlaces = true,
            decimal defaultValue = 0,
            string title = null,
            string message = null,
            Action deleteAction = null)
        {
            CloseAction = closeAction;

            AllowDecimalPlaces = allowDecimalPlaces;
            Input = defaultValue;
            Title = title ?? UIResources.Input;
            Message = message;

            SaveChangesCommand = new Command(SaveChanges);
            // Cancel uses the captured argument, not CloseAction, so replacing CloseAction later
            // changes only the save path.
            CloseCommand = new Command(() => { closeAction.Invoke(null); });

            // DeleteCommand stays null without deleteAction, so the view can bind to a missing
            // command and get no delete button action.
            if (deleteAction != null)
            {
                DeleteCommand = new Command(deleteAction);
            }
        }

        /// <summary>
        /// Действие , которое должна выполнить модель при закрытии
        /// </summary>
        public Action<decimal?> CloseAction { get; set; }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public sealed override string Title { get; set; }

        private bool allowDecimalPlaces;

        /// <summary>
        /// Разрешен ли ввод десяичных чисел
        /// </summary>
        public bool AllowDecimalPlaces
        {
            get { return allowDecimalPlaces; }
            set
            {
                if (allowDecimalPlaces == value) return;
                allowDecimalPlaces = value;
                RaisePropertyChanged(nameof(AllowDecimalPlaces));
            }
        }

        /// <summary>
        /// Результат ввода
        /// </summary>
        public decimal? Result { get; set; }

        /// <summary>
        /// Сообшение для пользователя
        /// </summary>
        public string Message { get; set; }

        private decimal input;

        /// <summary>
        /// Вводимое значение
        /// </summary>
        public decimal Input
        {
            get { return input; }
            set
            {
                // Equals boxes both decimals and compares values, so 1.0 and 1.00 count as equal
                // and raise no notification.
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
        /// Команда очистки ввода
        /// </summary>
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Saves the current Input even when it is still the default, so 0 means confirmed zero,
        /// never cancel.
        /// </summary>
        private void SaveChanges()
        {
            Result = Input;
            CloseAction.Invoke(Result);
        }
    }
}
