using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    /// <summary>
    /// Моделька окна с сообщением о потере связи с основным компьютером.
    /// </summary>
    internal sealed class MainTerminalConnectionLostViewModel :
        WindowViewModelBase<IMainTerminalConnectionLostViewModel>,
        IMainTerminalConnectionLostViewModel
    {
        /// <summary>
        /// Создает самого себя.
        /// </summary>
        /// <param name="title">Заголовок окна.</param>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="finishText">Содержимое кнопки закрытия.</param>
        /// <param name="finishAction">Действие, которое нужно совершить после нажатия кнопки закрытия.</param>
        public MainTerminalConnectionLostViewModel(string title, string message, string finishText, Action finishAction)
        {
            // Title, message and button text are stored as given, so null or empty strings reach
            // the window unchanged.
            Title = title;
            Message = message;
            FinishText = finishText;
            // Only finishAction is checked: a null here throws at construction instead of leaving
            // a button that fails when pressed.
            FinishCommand = new Command(
                finishAction ?? throw new ArgumentNullException(nameof(finishAction)));
        }

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        public override string Title { get; set; }

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Содержимое кнопки закрытия.
        /// </summary>
        public string FinishText { get; }

        /// <summary>
        /// Команда для закрытия окна.
        /// </summary>
        public ICommand FinishCommand { get; }
    }
}
