/*
 * A read-only row for one marked-goods sale: product code and name, amount, sale time, session and
 * cheque numbers, and the state, nullable request time and description of its document.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    public interface ICommonMarkSaleViewModel
    {
        string Gtin { get; }
        string ProductName { get; }
        decimal Amount { get; }
        DateTime SaleDateTime { get; }
        string CafeSessionNumber { get; }
        string ChequeNumber { get; }
        string DocumentState { get; }
        DateTime? DocumentRequestDateTime { get; }
        string DocumentDescription { get; }
    }
}
