using System.Windows;
using System.Windows.Controls;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.TemplateSelectors
{
    /// <summary>
    /// Picks the view of a view model: the window resource keyed by the DataTemplateKey of the
    /// interface the view model registered itself under. WPF does not apply a DataTemplate whose
    /// DataType is an interface by itself, hence this selector.
    /// </summary>
    public sealed class ViewModelToViewContentTemplateSelector : DataTemplateSelector
    {
        private readonly IViewModelToViewContentTemplateSelectorDependencies deps;

        public ViewModelToViewContentTemplateSelector() : this(new ViewModelToViewContentTemplateSelectorDependencies())
        {
        }

        public ViewModelToViewContentTemplateSelector(IViewModelToViewContentTemplateSelectorDependencies deps)
        {
            this.deps = deps;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            var viewModelInterface = deps.ViewModelInterfaceResolver.Value.GetInterface(item.GetType());
            return deps.WindowResourceHelper.Value.FindResource(new DataTemplateKey(viewModelInterface)) as DataTemplate;
        }
    }
}
