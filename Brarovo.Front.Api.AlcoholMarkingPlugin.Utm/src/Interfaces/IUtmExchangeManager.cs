/*
 * Contract for sending a sale or refund cheque with its strong-alcohol products to the UTM, and
 * for checking whether given excise stamps are available.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces
{
    public interface IUtmExchangeManager
    {
        Task<IUtmResult> SendUtmDocument(ChequeTaskData chequeTaskData, bool isRefund,
            params StrongAlcoholProduct[] strongAlcoholProducts);

        IUtmResult CheckExciseStampsAvailability(params string[] exciseStamps);
    }
}
