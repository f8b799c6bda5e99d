/*
 * Window view model for a yes-or-no question: the message and both button texts, flags to swap
 * button order and to choose alternative or error style, and one command per answer.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message
{
    public interface IYesNoMessageViewModel : IWindowViewModelBase<IYesNoMessageViewModel>
    {
        string Message { get; }
        string YesText { get; }
        string NoText { get; }
        bool IsReverseButtons { get; }
        bool IsUseAlternativeStyle { get; }
        bool IsUseErrorStyle { get; }
        ICommand YesCommand { get; }
        ICommand NoCommand { get; }
    }
}
