/*
 * Wraps a ChequeTask with a settable order id, refund flag, operation time and sales list. Sales
 * holds the raw ChequeSale objects, not wrappers.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;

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
