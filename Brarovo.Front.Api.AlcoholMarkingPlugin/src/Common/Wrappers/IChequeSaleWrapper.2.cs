/*
 * Wraps a ChequeSale as Original with a settable product id, nullable amount and sum, transfer
 * type and commodity mark.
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
