/*
 * Carries the identifying data of one cheque printed on one cash register. The constructor sets
 * every value once, and the getter-only properties cannot be reassigned after that, so an instance
 * can be passed between components unchanged.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
    using System;

    public sealed class ChequeTaskData
    {
        public Guid CashRegisterId { get; }

        public int OrderNumber { get; }

        public int ChequeNumber { get; }

        public DateTime ChequeDateTime { get; }

        public string DeviceNumber { get; }

        public int SessionNumber { get; }

        /// <summary>
        /// The parameter order differs from the property order: cashRegisterId comes last, so
        /// positional callers must pass it after the session number.
        /// </summary>
        public ChequeTaskData(int orderNumber, int chequeNumber, DateTime chequeDateTime, string deviceNumber, int sessionNumber, Guid cashRegisterId)
        {
            OrderNumber = orderNumber;
            ChequeNumber = chequeNumber;
            ChequeDateTime = chequeDateTime;
            DeviceNumber = deviceNumber;
            SessionNumber = sessionNumber;
            CashRegisterId = cashRegisterId;
        }
    }
}
