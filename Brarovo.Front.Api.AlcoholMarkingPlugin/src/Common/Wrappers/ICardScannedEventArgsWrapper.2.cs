/*
 * Wraps CardScannedEventArgs as Original and lets callers assign data through SetData.
 */
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface ICardScannedEventArgsWrapper
	{
		CardScannedEventArgs Original { get; }

		void SetData(string data);
	}
}
