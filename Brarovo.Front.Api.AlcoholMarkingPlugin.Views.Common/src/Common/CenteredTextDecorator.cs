/*
 * Decorator that arranges its child, measures the child's drawn content bounds, then shifts the
 * child vertically so the empty space above and below the visible ink is equal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    public class CenteredTextDecorator : Decorator
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (!(Child is FrameworkElement child))
            {
                // Without a FrameworkElement child, it uses plain Decorator arrangement.
                return base.ArrangeOverride(arrangeSize);
            }

            child.Arrange(new Rect(arrangeSize));
            var visualBounds = VisualTreeHelper.GetContentBounds(child);
            if (visualBounds != Rect.Empty)
            {
                var visualTopInset = visualBounds.Top;
                var visualBottomInset = child.ActualHeight - visualBounds.Bottom;
                var centeredVisualTopInset = (visualTopInset + visualBottomInset) / 2;
                // Example: top inset 2, ActualHeight 20, bounds bottom 14 gives bottom inset 6;
                // centered inset is 4, so the child moves down 2, leaving 4 above and below.
                child.Arrange(new Rect(new Point(0, centeredVisualTopInset - visualTopInset), arrangeSize));
            }

            return arrangeSize;
        }
    }
}
