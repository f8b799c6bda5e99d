/*
 * Window view model for picking an hour and minute. It has digit, arrow, save and close commands,
 * read-only Hours and Minutes, and a settable CurrentDigit of type HourMinuteDigit.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface ITimeViewModel : IWindowViewModelBase<ITimeViewModel>
    {
        ICommand CloseCommand { get; }
        ICommand SaveResultCommand { get; }
        /// <summary>
        /// Typed as Command&lt;int&gt; rather than ICommand, so the view passes the pressed number
        /// as an int parameter.
        /// </summary>
        Command<int> NumberButtonCommand { get; }
        ICommand HourUpArrowPressedCommand { get; }
        ICommand HourDownArrowPressedCommand { get; }
        ICommand MinuteUpArrowPressedCommand { get; }
        ICommand MinuteDownArrowPressedCommand { get; }
        int Hours { get; }
        int Minutes { get; }
        HourMinuteDigit CurrentDigit { get; set; }
    }
}
