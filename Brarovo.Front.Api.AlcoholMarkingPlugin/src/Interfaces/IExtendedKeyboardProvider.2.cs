/*
 * Declares a keyboard prompt taking a title, a barcode switch and optional button captions, and
 * returning a string.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Interfaces
{
	public interface IExtendedKeyboardProvider
	{
		string ShowExtendedKeyboard(string title, bool enableBarcode, string okBtnText = null,
			string cancelBtnText = null);
	}
}
