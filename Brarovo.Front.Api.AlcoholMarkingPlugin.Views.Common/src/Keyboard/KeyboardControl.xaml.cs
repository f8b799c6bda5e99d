/*
 * WPF code-behind for a free-text entry control that exposes a Result dependency property. When
 * the inner text box loads, it takes keyboard focus and puts the caret after any existing text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyboardInput = System.Windows.Input.Keyboard;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    /// <summary>
    /// Interaction logic for KeyboardControl.xaml
    /// </summary>
    public partial class KeyboardControl
    {
        public string Result
        {
            get { return (string) GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so Result stays null until something sets it.
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(string), typeof(KeyboardControl),
                new FrameworkPropertyMetadata(null));

        public KeyboardControl()
        {
            InitializeComponent();
        }

        private void txtInput_OnLoaded(object sender, RoutedEventArgs e)
        {
            KeyboardInput.Focus(txtInput);
            txtInput.Focus();
            txtInput.ScrollToEnd();
            // Putting the caret at the text length makes new typing append to prefilled text;
            // empty text puts it at 0.
            txtInput.CaretIndex = string.IsNullOrEmpty(txtInput.Text) ? 0 : txtInput.Text.Length;
        }
    }
}
