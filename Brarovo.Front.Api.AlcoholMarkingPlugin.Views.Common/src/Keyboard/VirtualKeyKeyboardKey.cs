using System.Windows;
using WindowsInput;
using WindowsInput.Native;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    public class VirtualKeyKeyboardKey : KeyboardKey
    {
        public VirtualKeyCode VirtualKey
        {
            get => (VirtualKeyCode)GetValue(VirtualKeyProperty);
            set => SetValue(VirtualKeyProperty, value);
        }
        
        public static readonly DependencyProperty VirtualKeyProperty =
            DependencyProperty.RegisterAttached(nameof(VirtualKey), typeof(VirtualKeyCode), typeof(VirtualKeyKeyboardKey));

        static VirtualKeyKeyboardKey()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualKeyKeyboardKey), new FrameworkPropertyMetadata(typeof(VirtualKeyKeyboardKey)));
        }

        protected override void OnClick()
        {
            // Caps lock is sent as shift on letter keys only, so the system caps lock state is not
            // toggled, digits and signs stay unshifted, and only one modifier key is ever held
            // around the stroke.
            VirtualKeyCode modifier = default(VirtualKeyCode);
            var simulator = new InputSimulator();
            if (IsShifted)
            {
                modifier = VirtualKeyCode.SHIFT;
            }
            if (IsCapsLocked && VirtualKey >= VirtualKeyCode.VK_A && VirtualKey <= VirtualKeyCode.VK_Z)
            {
                modifier = VirtualKeyCode.SHIFT;
            }
            if (modifier != default(VirtualKeyCode))
            {
                // The modifier is pressed, the key is tapped, then the modifier is released, so
                // shift is not left held after the click.
                simulator.Keyboard.ModifiedKeyStroke(modifier, VirtualKey);
            }
            else
            {
                simulator.Keyboard.KeyPress(VirtualKey);
            }
            // Called after the key press, so base click handling runs only once the key has been
            // sent.
            base.OnClick();
        }
    }
}
