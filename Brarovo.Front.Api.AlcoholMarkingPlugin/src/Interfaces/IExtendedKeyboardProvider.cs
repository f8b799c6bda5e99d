/*
 * Declares a titled keyboard prompt with a barcode switch and optional button captions.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces
{
    public interface IExtendedKeyboardProvider
    {
        string ShowExtendedKeyboard(string title, bool enableBarcode, string okBtnText = null, string cancelBtnText = null);
    }
}
