/*
 * Wraps a CashRegisterStatus with settable OFD document number, session number and serial number,
 * plus a nullable session status that may have no value.
 */
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface ICashRegisterStatusWrapper
    {    
        CashRegisterStatus Original { get; }

        int OfdDocumentNumber { get; set; }

        int SessionNumber { get; set; }

        string SerialNumber { get; set; }

        int? SessionStatus { get; set; }
    }
}
