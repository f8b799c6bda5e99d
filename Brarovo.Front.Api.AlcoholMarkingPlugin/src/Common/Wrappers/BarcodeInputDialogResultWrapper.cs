/*
 * Builds a BarcodeInputDialogResult without running any of its constructors, so every field of
 * Original keeps its default value, and carries a Barcode beside it on the wrapper, which Create
 * fills in.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.View;

public sealed class BarcodeInputDialogResultWrapper : IBarcodeInputDialogResultWrapper
{
    readonly BarcodeInputDialogResult _instance;

    public BarcodeInputDialogResultWrapper()
    {
        this._instance = (BarcodeInputDialogResult)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(BarcodeInputDialogResult));
    }

    public BarcodeInputDialogResult Original => this._instance;

    public string? Barcode { get; set; }

    public static IBarcodeInputDialogResultWrapper Create(
        string? barcode = null)
    {
        return new BarcodeInputDialogResultWrapper()
        {
            Barcode = barcode,
        };
    }
}
