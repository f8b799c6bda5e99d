/*
 * Document processing statuses. The EnumMember values are the wire strings, e.g. "PARSE_ERROR"
 * maps to ParseWithError.
 */
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
	internal enum DocumentStatus
	{
		[EnumMember(Value = "IN_PROGRESS")]
		InProgress,

		[EnumMember(Value = "CHECKED_OK")]
		CheckedOk,

		[EnumMember(Value = "CHECKED_NOT_OK")]
		CheckedNotOk,

		[EnumMember(Value = "PROCESSING_ERROR")]
		ProcessingError,

		[EnumMember(Value = "PARSE_ERROR")]
		ParseWithError,

		[EnumMember(Value = "WAIT_FOR_CONTINUATION")]
		WaitForContinuation,
	}
}
