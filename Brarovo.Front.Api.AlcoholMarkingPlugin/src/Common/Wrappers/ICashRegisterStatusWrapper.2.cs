/*
 * Wraps CashRegisterStatus as Original with settable document number, session number, serial
 * number and a nullable session status.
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
