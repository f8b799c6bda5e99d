/*
 * Window view model for numeric entry: the input as a decimal and as text, optional Min and Max
 * bounds, a switch for decimal places, and save, close and delete commands.
 */
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces
{
    public interface INumpadViewModel : IWindowViewModelBase<INumpadViewModel>
    {
        #region Commands
        ICommand SaveChangesCommand { get; }
        ICommand CloseCommand { get; }
        ICommand DeleteCommand { get; }
        #endregion
        /// <summary>
        /// Result is nullable, so a missing value can be told apart from zero.
        /// </summary>
        decimal? Result { get; set; }
        decimal Input { get; set; }
        string InputText { get; set; }
        bool HasInput { get; }
        string Message { get; set; }
        bool AllowDecimalPlaces { get; set; }
        decimal? Min { get; }
        decimal? Max { get; }
    }
}
