/*
 * Whenever the ListBox's item collection is reset, for example by a view refresh, scrolls the
 * first item marked IsSelected into view; other change actions are ignored.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Behaviors
{
    public class ScrollIntoViewBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged += OnListBox_CollectionChanged;
        }

        protected override void OnDetaching()
        {
            ((INotifyCollectionChanged)AssociatedObject.Items).CollectionChanged -= OnListBox_CollectionChanged;
        }

        private void OnListBox_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var listbox = AssociatedObject;

            if (e.Action != NotifyCollectionChangedAction.Reset)
                return;

            // Every item is cast to IChooserItemViewModel, so the list must hold only such items.
            // The scan stops at the first selected item, and nothing scrolls if none is selected.
            foreach (var item in (IEnumerable)listbox.Items)
            {
                var chooserItem = (IChooserItemViewModel)item;

                if (!chooserItem.IsSelected)
                    continue;

                listbox.ScrollIntoView(item);
                return;
            }
        }
    }
}
