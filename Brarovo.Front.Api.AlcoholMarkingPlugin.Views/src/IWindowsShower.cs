/*
 * Declares a view-side service that shows windows for view models, picks files through an open
 * dialog and finds window resources.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views
{
    public interface IWindowsShower
    {
        void Show(IWindowViewModelBase viewModel);

        string GetPathFromStandardOpenFileDialog(string filter = null);

        object FindWindowResource(object key);
    }
}
