// Stand-in for the host SDK (Brarovo.Front.Api): the host's popups and dialogs a plug-in shows through the view manager.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.UI
{
    /// <summary>
    /// Shows the host's popups and dialogs on the terminal and returns the user's answer.
    /// </summary>
    public interface IViewManager
    {
        void ShowErrorPopup(string message, string title = null);

        void ShowOkPopup(string title, string message, string okButtonText = null);

        bool ShowOkCancelPopup(string title, string message);

        bool ShowYesNoPopup(string title, string message, string yesButtonText = null, string noButtonText = null);

        /// <summary>
        /// Returns the chosen item, or default(T) when the chooser was dismissed.
        /// </summary>
        T ShowChooserPopup<T>(string title, IEnumerable<T> items, Func<T, string> textGetter, T selectedItem, ButtonWidth buttonWidth = ButtonWidth.Single);

        /// <summary>
        /// Returns the index of the chosen item, or -1 when the chooser was dismissed.
        /// </summary>
        int ShowChooserPopup(string title, IEnumerable<string> items, int selectedIndex, ButtonWidth buttonWidth = ButtonWidth.Single);

        /// <summary>
        /// Returns the entered text, or null when the keyboard was dismissed.
        /// </summary>
        string ShowKeyboard(string title, string initialText = null, bool isMultiline = false, int maxLength = int.MaxValue,
            bool isPassword = false, bool capitalize = false, string okButtonText = null, string cancelButtonText = null);

        /// <summary>
        /// Returns a StringInputDialogResult for typed text, a BarcodeInputDialogResult for a scanned
        /// barcode, or null when the dialog was dismissed.
        /// </summary>
        IInputDialogResult ShowExtendedKeyboardDialog(string title, string initialText = "", bool capitalize = true, int maxLength = int.MaxValue,
            bool isMultiline = false, bool isPassword = false, bool onlyDigits = false, bool enableBarcode = false,
            string okButtonText = null, string cancelButtonText = null);

        /// <summary>
        /// Returns a NumberInputDialogResult for a number, or null when the dialog was dismissed.
        /// </summary>
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes textInputType, int? value);
    }

    public enum ButtonWidth
    {
        Single,
        OneToThird,
        Third,
        Half,
        Double,
        Full,
        ExtraLong
    }
}
