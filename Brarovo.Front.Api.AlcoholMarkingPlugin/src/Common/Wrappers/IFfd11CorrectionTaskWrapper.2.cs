/*
 * Wraps Ffd11CorrectionTask as Original with a settable refund flag and a list of ChequeSale
 * items.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IFfd11CorrectionTaskWrapper
	{
		Ffd11CorrectionTask Original { get; }

		bool IsRefund { get; set; }
		List<ChequeSale> Sales { get; set; }
	}
}
