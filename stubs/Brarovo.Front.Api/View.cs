// Stand-in for the host SDK (Brarovo.Front.Api): results of the host's input dialogs and transfer objects it hands to plug-ins.
namespace Brarovo.Front.Api.Data.View
{
    public interface IInputDialogResult
    {
    }

    public sealed class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }

    public sealed class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
    }
}

namespace Brarovo.Front.Api.Data.DataTransferObjects
{
    public class AlcoholMarkingProduct
    {
    }
}
