/*
 * Wraps a BarcodeInputDialogResult as Original with a settable Barcode string.
 */
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IBarcodeInputDialogResultWrapper
	{
		BarcodeInputDialogResult Original { get; }
		string Barcode { get; set; }
	}
}
