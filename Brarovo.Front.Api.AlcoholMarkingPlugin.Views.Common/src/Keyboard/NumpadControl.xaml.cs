/*
 * WPF code-behind for a numeric keypad entry box. Its text box accepts only digits and, when
 * AllowDecimalPlaces is above zero, a single comma. Text input is filtered in PreviewTextInput,
 * and paste is blocked in PreviewExecuted so pasted text cannot skip that filter. On load, the box
 * takes focus, the caret moves to the end, and Return and Tab keys are not inserted.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyboardInput = System.Windows.Input.Keyboard;
using TextBox = System.Windows.Controls.TextBox;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    public partial class NumpadControl
    {
        public string Result
        {
            get { return (string)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public int AllowDecimalPlaces
        {
            get => (int) GetValue(AllowedDecimalPlacesProperty);
            set => SetValue(AllowedDecimalPlacesProperty, value);
        }

        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(string), typeof(NumpadControl),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The default of 0 means a comma is refused unless a positive value is set; only whether
        /// it exceeds zero is checked.
        /// </summary>
        public static readonly DependencyProperty AllowedDecimalPlacesProperty =
            DependencyProperty.Register(nameof(AllowDecimalPlaces), typeof(int), typeof(NumpadControl),
                                        new FrameworkPropertyMetadata(0));

        public NumpadControl()
        {
            InitializeComponent();
        }

        private void txtInput_OnLoaded(object sender, RoutedEventArgs e)
        {
            KeyboardInput.Focus(txtInput);
            txtInput.Focus();
            txtInput.ScrollToEnd();
            txtInput.CaretIndex = string.IsNullOrWhiteSpace(txtInput.Text) ? 0 : txtInput.Text.Length;
            txtInput.AcceptsReturn = false;
            txtInput.AcceptsTab = false;
        }

        /// <summary>
        /// Cancelling Paste keeps pasted text from bypassing the per-character filter below.
        /// </summary>
        private void txt_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void txtInput_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A comma passes only once, for example "12" takes a comma but "1,2" does not.
            if (e.Text == "," && AllowDecimalPlaces > 0 && !((TextBox) sender).Text.Contains(","))
            {
                e.Handled = false;
            }
            else
            {
                // Only the last character of the input is tested, so letters, dots and a second
                // comma are refused.
                e.Handled = !(char.IsDigit(e.Text, e.Text.Length - 1));
            }
            base.OnPreviewTextInput(e);
        }

        
    }
}
