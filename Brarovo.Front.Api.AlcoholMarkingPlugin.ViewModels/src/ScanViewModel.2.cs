/*
 * Holds the state of a scan window and reports its outcome through one callback given at
 * construction. The title, message and skip-button options come from the constructor, and
 * ScannedCode is filled by binding. The callback receives the scanned code on confirm, null on
 * cancel or when nothing was scanned, and an empty string on skip, so the caller can tell these
 * three outcomes apart.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
    /// <summary>
    /// ViewModel для окна сканирования
    /// </summary>
    public sealed class ScanViewModel : WindowViewModelBase<IScanViewModel>, IScanViewModel
    {
        /// <summary>
        /// Заголовок окна
        /// </summary>
        /// <remarks>Нужно что бы имплементировать реализацию IWindow</remarks>
        public override string Title { get; set; }
        private string message;

        /// <summary>
        /// Сообщение для пользователя
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                // A change notification is raised only when the text actually changes, so
                // assigning the same message again does not refresh the view.
                if (message == value) return;
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        private string scannedCode;

        /// <summary>
        /// Введенный с помощью сканера код
        /// </summary>
        public string ScannedCode
        {
            get { return scannedCode; }
            set
            {
                if (Equals(value, scannedCode)) return;
                scannedCode = value;
                RaisePropertyChanged(nameof(ScannedCode));
            }
        }
        private bool isShowSkip;
        /// <summary>
        /// Показывать ли кнопку "Пропустить"
        /// </summary>
        public bool IsShowSkip
        {
            get { return isShowSkip; }
            set
            {
                if (value == isShowSkip) return;
                isShowSkip = value;
                RaisePropertyChanged(nameof(IsShowSkip));
            }
        }
        private string customSkipMessage;

        /// <summary>
        /// Свойство для хранения кастомного текста кнопки "Пропустить"
        /// </summary>
        public string CustomSkipMessage
        {
            get => customSkipMessage;
            set
            {
                if (value == customSkipMessage) return;
                customSkipMessage = value;
                RaisePropertyChanged(nameof(CustomSkipMessage));
            }
        } 

        public ICommand CloseCommand { get; }

        public ICommand SkipCommand { get; }

        public ScanViewModel(string title, string message, Action<string> closeAction, bool isShowSkip = false, string customSkipMessage = null)
        {
            Title = title;
            Message = message;
            IsShowSkip = isShowSkip;
            CustomSkipMessage = customSkipMessage;
            // Stored for Close; SkipCommand below uses the same delegate through the captured
            // constructor parameter.
            this.closeAction = closeAction;

            CloseCommand = new Command<object>(Close);

            // Skip reports string.Empty rather than null, which separates a deliberate skip from a
            // cancel.
            SkipCommand = new Command(() =>
            {
                closeAction?.Invoke(string.Empty);
            });
        }

        private readonly Action<string> closeAction;

        /// <summary>
        /// Закрыть окно
        /// </summary>
        /// <param name="obj"></param>
        private void Close(object obj)
        {
            // A command parameter whose text is "Cancel" ends the scan with null; any other
            // parameter, including null, confirms.
            if (obj?.ToString() == "Cancel")
            {
                closeAction?.Invoke(null);
            }
            else
            {
                // An empty or null code is reported as null, the same as a cancel, so a confirm
                // with nothing scanned never yields string.Empty.
                closeAction?.Invoke(string.IsNullOrEmpty(ScannedCode) ? null : ScannedCode);
            }
        }
    }
}
