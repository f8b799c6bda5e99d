/*
 * Wraps CashRegisterChequeExtensions and exposes nothing beyond the wrapped instance as Original.
 */
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface ICashRegisterChequeExtensionsWrapper
	{
		CashRegisterChequeExtensions Original { get; }
	}
}
