/*
 * Wraps CashRegisterChequeExtensions and exposes only the wrapped instance, read-only.
 */
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface ICashRegisterChequeExtensionsWrapper
    {
        CashRegisterChequeExtensions Original { get; }
    }
}
