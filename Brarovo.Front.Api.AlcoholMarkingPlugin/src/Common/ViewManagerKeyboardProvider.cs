/*
 * Wraps the view manager's plain keyboard dialog as an input provider, passing the title and
 * initial text with an int.MaxValue length limit and returning the dialog's string as is.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal sealed class ViewManagerKeyboardProvider : IKeyboardInputProvider
    {
        private readonly IViewManager _viewManager;

        public ViewManagerKeyboardProvider(IViewManager viewManager)
        {
            _viewManager = viewManager;
        }

        public string ShowKeyboard(string title, string initialText)
        {
            return _viewManager.ShowKeyboard(title, initialText, false, int.MaxValue, false, false, null, null);
        }
    }
}
