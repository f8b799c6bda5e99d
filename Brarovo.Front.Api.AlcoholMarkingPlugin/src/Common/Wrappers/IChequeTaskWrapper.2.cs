/*
 * Wraps a ChequeTask as Original with a settable order id, refund flag, list of ChequeSale items
 * and operation time.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IChequeTaskWrapper
	{
		ChequeTask Original { get; }

		Guid OrderId { get; set; }
		bool IsRefund { get; set; }
		List<ChequeSale> Sales { get; set; }
		DateTime OperationTime { get; set; }
	}
}
