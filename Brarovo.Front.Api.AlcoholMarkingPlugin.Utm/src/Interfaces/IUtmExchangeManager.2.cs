using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces
{
    /// <summary>
    /// Интерфейс, определяющий поведение сервиса, обменивающегося информацией с УТМ.
    /// </summary>
    public interface IUtmExchangeManager
    {
        /// <summary>
        /// The params array may be empty. isRefund is passed separately from the cheque data, so
        /// the same data can describe either a sale or a refund.
        /// </summary>
        Task<IUtmResult> SendUtmDocument(ChequeTaskData chequeTaskData, bool isRefund, params StrongAlcoholProduct[] strongAlcoholProducts);

        /// <summary>
        /// Выполняет проверку наличия акцизных марок в Федеральной службе по регулированию алкогольного рынка (ФСРАР).
        /// </summary>
        /// <param name="exciseStamps"> Перечень кодов, подлежащих проверке. </param>
        /// <returns> Результат проверки наличия акцизных марок. </returns>
        IUtmResult CheckExciseStampsAvailability(params string[] exciseStamps);
    }
}
