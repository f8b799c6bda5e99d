using System.Windows;
using System.Windows.Controls;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    /// <summary>
    /// Key of the on-screen keyboard. IsShifted and IsCapsLocked are inherited from the Keyboard
    /// that holds the key.
    /// </summary>
    public class KeyboardKey : Button
    {
        public static readonly DependencyProperty IsShiftedProperty =
            Keyboard.IsShiftedProperty.AddOwner(typeof(KeyboardKey),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty IsCapsLockedProperty =
            Keyboard.IsCapsLockedProperty.AddOwner(typeof(KeyboardKey),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public bool IsShifted => (bool)GetValue(IsShiftedProperty);

        public bool IsCapsLocked => (bool)GetValue(IsCapsLockedProperty);
    }
}
