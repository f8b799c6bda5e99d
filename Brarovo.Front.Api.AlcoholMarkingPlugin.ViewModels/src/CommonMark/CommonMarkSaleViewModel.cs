/*
 * Immutable record of one sale of a marked item: product identifiers, amount, sale time, session
 * and cheque numbers, and the state, request time and description of its related document. Every
 * value is set once through object initializers.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;

public sealed class CommonMarkSaleViewModel : ImmutableObject, ICommonMarkSaleViewModel
{
    public CommonMarkSaleViewModel()
    {
    }

    public string? Gtin { get; init; }

    public string? ProductName { get; init; }

    public decimal Amount { get; init; }

    public DateTime SaleDateTime { get; init; }

    public string? CafeSessionNumber { get; init; }

    public string? ChequeNumber { get; init; }

    public string? DocumentState { get; init; }

    public DateTime? DocumentRequestDateTime { get; init; }

    public string? DocumentDescription { get; init; }
}
