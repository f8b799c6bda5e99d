/*
 * Keeps a touch pan from dragging the window when it reaches the scroll viewer's edge. While the
 * FixScrollBarBug flag read through AdditionalProps is true, every ManipulationBoundaryFeedback
 * event of the attached ScrollViewer is marked handled. Update always unsubscribes first and then
 * resubscribes only if the flag is set, so repeated calls never stack handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Behaviors
{
    /// <summary>
    /// With AdditionalProps.FixScrollBarBug set, a touch pan that reaches the end of the scroll
    /// viewer no longer drags the whole window with it (boundary feedback is swallowed).
    /// </summary>
    public sealed class SurfaceScrollViewerFixBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// The sender is cast without a check, so this callback may only be raised for this
        /// behavior; for any other owner the cast throws InvalidCastException.
        /// </summary>
        internal static void OnFixScrollBarBugChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SurfaceScrollViewerFixBehavior)d).Update();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Update();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.ManipulationBoundaryFeedback -= OnManipulationBoundaryFeedback;
            base.OnDetaching();
        }

        private void Update()
        {
            // A flag change made before attachment is skipped here, but OnAttached calls Update
            // again, so the flag still takes effect.
            if (AssociatedObject == null)
            {
                return;
            }

            AssociatedObject.ManipulationBoundaryFeedback -= OnManipulationBoundaryFeedback;
            if (AdditionalProps.GetFixScrollBarBug(this))
            {
                AssociatedObject.ManipulationBoundaryFeedback += OnManipulationBoundaryFeedback;
            }
        }

        private static void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
