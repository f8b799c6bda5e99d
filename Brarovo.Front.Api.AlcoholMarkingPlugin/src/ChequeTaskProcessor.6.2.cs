/*
 * Applies a refund to stored strong-alcohol sale records: items flagged as returned are deleted by
 * Id, and the rest are rewritten with their closed and cocktail volumes. A single log entry then
 * describes every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Devices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin;

public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
{
    private void SetOrderSaleDataRefund(List<(IOrderSaleDataEntityItem Item, bool IsReturned)> strongAlcoholProducts)
    {
        // An empty list returns before any data access, so nothing is logged.
        if (!strongAlcoholProducts.Any())
        {
            return;
        }

        // Each operation runs only when at least one item belongs to it, so neither gets an empty
        // list. For example, one kept and two returned items give one update and one removal of
        // two Ids.
        if (strongAlcoholProducts.Any(x => !x.IsReturned))
        {
            orderSaleDataOperations.Value.UpdateOrderSaleData(strongAlcoholProducts
                .Where(x => !x.IsReturned)
                .Select(x => (x.Item.Id, x.Item.ClosedVolume, x.Item.CocktailsVolume)).ToList());
        }
        
        if (strongAlcoholProducts.Any(x => x.IsReturned))
        {
            orderSaleDataOperations.Value.RemoveOrderSaleData(strongAlcoholProducts
                .Where(x => x.IsReturned)
                .Select(x => x.Item.Id)
                .ToList());
        }
        
        // Builds one line per item, in input order, joined by newlines into one Info call.
        var logMessages = strongAlcoholProducts.Select(x => !x.IsReturned
            ? $"Updated in db sale data, Id: {x.Item.Id}, order id: {x.Item.OrderId}, product id: {x.Item.ProductId}, menu id: {x.Item.MenuItemId}, excise stamp: {x.Item.ExciseStamp}, cheque date: {x.Item.ChequeDate}, closed volume: {x.Item.ClosedVolume}, cocktails volume: {x.Item.CocktailsVolume}"
            : $"Delete in db sale data, order id: {x.Item.OrderId}, product id: {x.Item.ProductId}, menu id: {x.Item.MenuItemId}, excise stamp: {x.Item.ExciseStamp}, cheque date: {x.Item.ChequeDate}, closed volume: {x.Item.ClosedVolume}, cocktails volume: {x.Item.CocktailsVolume}");

        log.Value.Info(string.Join(Environment.NewLine, logMessages));
    }
}
