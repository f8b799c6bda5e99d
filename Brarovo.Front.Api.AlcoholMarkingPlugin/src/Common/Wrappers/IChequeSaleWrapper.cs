/*
 * Wraps a ChequeSale with a settable product id, transfer type and commodity mark. Amount and Sum
 * are nullable decimals, so either may be absent.
 */
using System;
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IChequeSaleWrapper
    {    
        ChequeSale Original { get; }

        Guid ProductId { get; set; }

        decimal? Amount { get; set; }

        decimal? Sum { get; set; }

        ChequeTransferType TransferType { get; set; }

        string CommodityMark { get; set; }
    }
}
