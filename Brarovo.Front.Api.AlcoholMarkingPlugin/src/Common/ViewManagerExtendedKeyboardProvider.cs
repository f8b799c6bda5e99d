/*
 * Adapts the view manager's extended keyboard dialog to a single string, returning either typed
 * text or a scanned barcode from the same dialog.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal sealed class ViewManagerExtendedKeyboardProvider : IExtendedKeyboardProvider
    {
        private readonly IViewManager _viewManager;

        public ViewManagerExtendedKeyboardProvider(IViewManager viewManager)
        {
            _viewManager = viewManager;
        }
        
        public string ShowExtendedKeyboard(string title, bool enableBarcode, string okBtnText = null, string cancelBtnText = null)
        {
            // The dialog starts with empty text and an int.MaxValue length limit; enableBarcode
            // and the button captions are passed through unchanged.
            var result = _viewManager.ShowExtendedKeyboardDialog(title, "", true, int.MaxValue, false, false, false, enableBarcode, okBtnText, cancelBtnText);
            if (result == null)
                return null;

            switch (result)
            {
                case StringInputDialogResult textInputResult:
                    return textInputResult.Result;
                case BarcodeInputDialogResult barcodeResult:
                    return barcodeResult.Barcode;
                // Any other result type is rejected with ArgumentOutOfRangeException naming that
                // type, rather than being turned into text.
                default:
                    throw new ArgumentOutOfRangeException("result", "Неизвестный тип результата диалога: " + result.GetType().Name);
            }
        }
    }
}
