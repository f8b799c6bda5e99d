/*
 * Pairs a ChequeTask made without a constructor with order data kept on the wrapper's own
 * properties; the fields of Original stay at their defaults.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers;

using Brarovo.Front.Api.Data.Device.Tasks;
using System;
using System.Collections.Generic;

public sealed class ChequeTaskWrapper : IChequeTaskWrapper
{
    readonly ChequeTask _instance;

    public ChequeTaskWrapper()
    {
        this._instance = (ChequeTask)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ChequeTask));
    }

    public ChequeTask Original => this._instance;

    public Guid OrderId { get; set; }

    public bool IsRefund { get; set; }

    public List<ChequeSale> Sales { get; set; }
    
    public DateTime OperationTime { get; set; }

    public static IChequeTaskWrapper Create(
        Guid orderId = default,
        bool isRefund = false,
        DateTime operationTime = default)
    {
        // A default order id (Guid.Empty) is replaced by a new Guid, and a default time by the
        // local DateTime.Now; Sales is left null.
        return new ChequeTaskWrapper()
        {
            OrderId = orderId == default ? Guid.NewGuid() : orderId,
            IsRefund = isRefund,
            OperationTime = operationTime == default ? DateTime.Now : operationTime
        };
    }
}
