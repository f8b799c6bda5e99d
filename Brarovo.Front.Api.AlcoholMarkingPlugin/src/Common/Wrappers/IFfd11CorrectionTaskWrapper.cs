/*
 * Wraps an Ffd11CorrectionTask with the same settable IsRefund flag and ChequeSale list that
 * IChequeTaskWrapper exposes.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IFfd11CorrectionTaskWrapper
    {
        Ffd11CorrectionTask Original { get; }

        bool IsRefund { get; set; }

        List<ChequeSale> Sales { get; set; }
    }
}
