/*
 * Tells whether a cheque transfer type is allowed. Every value except Undefined, DoNotTransfer and
 * LegalEntity counts as allowed.
 */
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.FrontEntity
{
    internal static class ChequeTransferTypeExtensions
    {
        public static bool IsAllowedChequeTransferType(this ChequeTransferType transferType)
        {
            return !(transferType == ChequeTransferType.Undefined ||
                     transferType == ChequeTransferType.DoNotTransfer ||
                     transferType == ChequeTransferType.LegalEntity);
        }
    }
}
