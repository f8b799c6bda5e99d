using System.Windows;
using System.Windows.Controls;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.TemplateSelectors
{
    /// <summary>
    /// Picks the DataTemplate set as AdditionalProps.AdditionalContent on the element that shows
    /// the item (the content presenter or the control it belongs to). Anything else set there is
    /// logged and no template is picked.
    /// </summary>
    public sealed class AdditionalPropsTemplateSelector : DataTemplateSelector
    {
        private readonly IAdditionalPropsDependencies deps;

        public AdditionalPropsTemplateSelector() : this(new AdditionalPropsDependencies())
        {
        }

        public AdditionalPropsTemplateSelector(IAdditionalPropsDependencies deps)
        {
            this.deps = deps;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement element))
            {
                return null;
            }

            var content = AdditionalProps.GetAdditionalContent(element)
                          ?? (element.TemplatedParent is FrameworkElement parent ? AdditionalProps.GetAdditionalContent(parent) : null);
            if (content == null || content is DataTemplate)
            {
                return (DataTemplate)content;
            }

            deps.Log.Value.Warn($"AdditionalContent of {element.GetType().Name} is {content.GetType().Name}, not a DataTemplate.");
            return null;
        }
    }
}
