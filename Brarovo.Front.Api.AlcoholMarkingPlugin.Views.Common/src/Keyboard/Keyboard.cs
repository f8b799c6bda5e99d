using System.Windows;
using System.Windows.Controls;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    /// <summary>
    /// On-screen keyboard (its keys are in the Generic.xaml template). The keys send key strokes to
    /// the focused element and take no focus themselves, so the text box beside it keeps typing.
    /// IsShifted and IsCapsLocked flow down to every key.
    /// </summary>
    public class Keyboard : Control
    {
        public static readonly DependencyProperty IsShiftedProperty =
            DependencyProperty.RegisterAttached("IsShifted", typeof(bool), typeof(Keyboard),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty IsCapsLockedProperty =
            DependencyProperty.RegisterAttached("IsCapsLocked", typeof(bool), typeof(Keyboard),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        static Keyboard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Keyboard), new FrameworkPropertyMetadata(typeof(Keyboard)));
        }

        public bool IsShifted
        {
            get => (bool)GetValue(IsShiftedProperty);
            set => SetValue(IsShiftedProperty, value);
        }

        public bool IsCapsLocked
        {
            get => (bool)GetValue(IsCapsLockedProperty);
            set => SetValue(IsCapsLockedProperty, value);
        }
    }
}
