/*
 * Supplies a lazily created barcode helper, referenced through the Core namespace.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies
{
    public interface IFiscalRegisterHelperDependencies
    {
        Lazy<Core.IBarcodeHelper> BarcodeHelper { get; }
    }
}
