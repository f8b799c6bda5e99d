/*
 * Builds a ChequeSale with a product, amount, sum, transfer type and commodity mark: the instance
 * is made without a constructor, and each wrapper property reads and writes the matching
 * ChequeSale backing field by reflection, so Original reflects what was set.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.Device.Tasks;
using System;
using System.Reflection;

public sealed class ChequeSaleWrapper : IChequeSaleWrapper
{
    /// <summary>
    /// Handles are resolved once per process; an unmatched name leaves null, and the first access
    /// through it throws NullReferenceException.
    /// </summary>
    private static readonly FieldInfo s_productIdField =
        typeof(ChequeSale).GetField("<ProductId>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_amountField =
        typeof(ChequeSale).GetField("<Amount>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_sumField =
        typeof(ChequeSale).GetField("<Sum>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_transferTypeField =
        typeof(ChequeSale).GetField("<TransferType>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo s_commodityMarkField =
        typeof(ChequeSale).GetField("<CommodityMark>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;

    readonly ChequeSale _instance;

    public ChequeSaleWrapper()
    {
        this._instance = (ChequeSale)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ChequeSale));
    }

    public ChequeSale Original => this._instance;

    /// <summary>
    /// On a fresh instance this field holds Guid.Empty.
    /// </summary>
    public Guid ProductId { get => (Guid)s_productIdField.GetValue(this._instance)!; set => s_productIdField.SetValue(this._instance, value); }

    public decimal? Amount { get => (decimal?)s_amountField.GetValue(this._instance); set => s_amountField.SetValue(this._instance, value); }

    public decimal? Sum { get => (decimal?)s_sumField.GetValue(this._instance); set => s_sumField.SetValue(this._instance, value); }

    public ChequeTransferType TransferType { get => (ChequeTransferType)s_transferTypeField.GetValue(this._instance)!; set => s_transferTypeField.SetValue(this._instance, value); }

    public string? CommodityMark { get => (string?)s_commodityMarkField.GetValue(this._instance); set => s_commodityMarkField.SetValue(this._instance, value); }

    /// <summary>
    /// Static, so it can change the transfer type of any ChequeSale, including one not made by this
    /// wrapper.
    /// </summary>
    public static void SetTransferType(ChequeSale sale, ChequeTransferType transferType)
    {
        s_transferTypeField.SetValue(sale, transferType);
    }

    /// <summary>
    /// The defaults are one unit, sum 100, transfer type Put and no commodity mark; amount and sum
    /// are always stored as non-null values in the decimal? fields.
    /// </summary>
    public static IChequeSaleWrapper Create(
        Guid productId,
        decimal amount = 1,
        decimal sum = 100,
        ChequeTransferType transferType = ChequeTransferType.Put,
        string? commodityMark = null)
    {
        return new ChequeSaleWrapper()
        {
            ProductId = productId,
            Amount = amount,
            Sum = sum,
            TransferType = transferType,
            CommodityMark = commodityMark
        };
    }
}
