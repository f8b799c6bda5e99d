using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal static class OrderSaleDataActualizer
    {
        /// <summary>
        /// Актуализировать состояние локальной базы данных системы под данные возврата:
        /// записи КМ, совпавшие с записью возврата по объёму (cocktails/closed volume), удаляются,
        /// записи КМ с другим объёмом уменьшаются на объём из возврата
        /// </summary>
        internal static void ActualizeOrderSaleData(Guid orderId
            , IReadOnlyCollection<IOrderSaleDataEntityItem> returnOrderSaleData
            , IOrderSaleDataDbOperations orderSaleDataDb
            , ILogAlcoholMarkingPlugin log)
        {
            // Both passes below read this snapshot, so a record is either removed or reduced,
            // never both; a record with no matching Id in the return is left untouched.
            var localOrderSaleData = orderSaleDataDb.GetOrderSaleData(orderId);

            //выявление записей, которые необходимо удалить
            var orderSaleDataToDelete = localOrderSaleData
                .Where(x => returnOrderSaleData.Any(y => y.Id == x.Id && (x.CocktailsVolume > 0
                    ? x.CocktailsVolume == y.CocktailsVolume
                    : x.ClosedVolume == y.ClosedVolume)))
                .ToList();

            if (orderSaleDataToDelete.Any()) //если сконфигурированы записи для удаления
            {
                orderSaleDataDb.RemoveOrderSaleData(orderSaleDataToDelete.Select(x => x.Id).ToList());
                log.Info("Removed OrderSaleData " + string.Join(Environment.NewLine, orderSaleDataToDelete
                             .Select(x => $"exciseStamp: {x.ExciseStamp}, cocktailsVolume: {x.CocktailsVolume}, closedOrder: {x.ClosedVolume}, isSentToServer: {x.IsSentToServer}")));
            }

            //выявление записей, которые необходимо обновить (совпали по Id - но не совпали по количеству)
            var orderSaleDataToUpdate = localOrderSaleData
                .Where(x => returnOrderSaleData.Any(y => y.Id == x.Id && (x.CocktailsVolume > 0
                    ? x.CocktailsVolume != y.CocktailsVolume
                    : x.ClosedVolume != y.ClosedVolume)))
                .Select(x => (
                    x.Id
                    , closedVolume: x.ClosedVolume - returnOrderSaleData.First(y => y.Id == x.Id).ClosedVolume
                    , cocktailsVolume: x.CocktailsVolume - returnOrderSaleData.First(y => y.Id == x.Id).CocktailsVolume))
                .ToList();

            if (orderSaleDataToUpdate.Any()) //если сконфигурированы записи для обновления
            {
                orderSaleDataDb.UpdateOrderSaleData(orderSaleDataToUpdate);

                // Logs the pre-update values from the local snapshot, not the reduced ones.
                log.Info("Updated OrderSaleData " + string.Join(Environment.NewLine, localOrderSaleData
                             .Where(x => orderSaleDataToUpdate.Any(u => u.Id == x.Id))
                             .Select(x => $"exciseStamp: {x.ExciseStamp}, cocktailsVolume: {x.CocktailsVolume}, closedOrder: {x.ClosedVolume}, isSentToServer: {x.IsSentToServer}")));
            }
        }
    }
}
