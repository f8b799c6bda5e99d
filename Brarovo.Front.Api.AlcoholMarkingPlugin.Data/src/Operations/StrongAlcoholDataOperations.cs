/*
 * Checks whether excise stamps on opened strong alcohol bottles are still usable at the front. It
 * records the result in the local database and queues status updates for a server. It also builds
 * the list of strong alcohol products offered for bottling. ActualizeIsActiveInFrontExciseStamps
 * asks the plugin operations to check the stamps and sorts them into failed and available sets
 * using the stamps named in any EgaisDataException. Both sets are written locally and handed to
 * SendToServer. Every collaborator is reached lazily through the injected dependencies object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Exceptions;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Operations
{
    /// <summary>
    /// Holds no state of its own beyond the dependencies, so each call reads the config afresh.
    /// </summary>
    public sealed class StrongAlcoholDataOperations : IStrongAlcoholDataOperations
    {
        private readonly IStrongAlcoholDataOperationsDependencies deps;

        public StrongAlcoholDataOperations(IStrongAlcoholDataOperationsDependencies deps)
        {
            this.deps = deps;
        }

        /// <summary>
        /// Only opened bottles of the given products are checked, and only those that still pass
        /// the opening-date check for the configured number of days.
        /// </summary>
        public void ActualizeIsActiveInFrontExciseStamps(params Guid[] productIds)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var checkAfterDays = config.GetNoNeedCheckExciseStampIsActiveInFrontAfterDays();
            // This is a lazy query over the loaded items, so it is enumerated here and again when
            // choosing the stamps to send as in stock.
            var openForBottlingEntityItems = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => productIds.Contains(x.ProductId) && x.IsAvailableVolumeByOpeningDate(checkAfterDays));
            
            var exciseStamps = openForBottlingEntityItems
                .Select(x => x.ExciseStamp)
                .ToList();

            if (!exciseStamps.Any())
            {
                // With no matching opened bottle, nothing is checked, updated or sent.
                return;
            }

            var failedExciseStamps = new List<string>();
            try
            {
                // A normal return means every stamp passed. Failures are reported only through
                // EgaisDataException.
                deps.PluginOperations.Value.ExistsEgaisMarkInfo(exciseStamps, config.FsrarId);
            }
            catch (EgaisDataException exc)
            {
                // A stamp fails when the exception lists it as missing, as having an empty volume,
                // or in the first item of an unequal-FSRAR-id pair. A null list counts as no
                // match. For example, with stamps A, B and C and B in ExciseStampsEmptyVolumes,
                // the failed set is [B] and the available set is [A, C]. If nothing matches, every
                // stamp is treated as available.
                failedExciseStamps = exciseStamps.Where(x => ((exc.ExciseStamps?.Contains(x) ?? false)
                                                             || (exc.ExciseStampsEmptyVolumes?.Contains(x) ?? false))
                                                             || (exc.ExciseStampsUnequalFsrarIds?.Select(b => b.Item1).Contains(x) ?? false))
                                                    .ToList();

                if (failedExciseStamps.Any())
                {
                    deps.Log.Value.Info($"IsActiveInFront: False for {string.Join(", ", failedExciseStamps)}."
                                        + $"{Environment.NewLine}Received: {exc.Message}");
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(failedExciseStamps, false);
                    SendToServer(failedExciseStamps, ExciseStatus.Unavailable);
                }
            }

            // Except also drops duplicate stamps from the available list.
            var availableExciseStamps = exciseStamps.Except(failedExciseStamps).ToList();

            if (!availableExciseStamps.Any())
            {
                return;
            }

            deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(availableExciseStamps, true);
            deps.Log.Value.Info($"IsActiveInFront: True for {string.Join(", ", availableExciseStamps)}");

            // Of the available stamps, only those not yet active at the front but active in UTM
            // are reported as in stock, so stamps already reported are not sent again.
            var toSendAvailableList = openForBottlingEntityItems
                .Where(x => availableExciseStamps.Contains(x.ExciseStamp) 
                            && !x.IsActiveInFront 
                            && x.IsActiveInUtm)
                .Select(x => x.ExciseStamp)
                .ToList();

            if (toSendAvailableList.Any())
            {
                SendToServer(toSendAvailableList, ExciseStatus.InStock);
            }
        }

        /// <summary>
        /// Catches and logs every exception, so a failure here never stops the caller. The user
        /// sees a UI error message instead.
        /// </summary>
        private void SendToServer(List<string> exciseStamps, ExciseStatus status)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();

                // Without an FSRAR id, nothing is queued and the sent flag in the local database
                // is left unchanged.
                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    deps.Log.Value.Info($"FsrarId is not set in config, cannot send excise stamps status data to server.");
                    deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, 
                                                                $"{UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR}");
                    return; 
                }

                var date = DateTime.Now;
                // Every stamp in one call shares the same FSRAR id, status and local timestamp.
                var markInfos = exciseStamps.Select(x => (x, config.FsrarId, status, date)).ToList();

                deps.Log.Value.Info($"Sending to server excise stamps status {status} data");
                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(markInfos);
                deps.Log.Value.Info($"Successfully sent to server excise stamps status data, updating local db:"
                                    + $"{Environment.NewLine}{string.Join(Environment.NewLine, exciseStamps)}");
                // The sent flag is set only after queueing succeeds. If queueing throws, the flag
                // stays as it was.
                deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, true);
                deps.Log.Value.Info($"Successfully updated local db");
            }
            catch (Exception exc)
            {
                deps.Log.Value.Error($"Error while SendToServer.", exc);
                deps.PluginOperations.Value.AddErrorMessage(UIResources.ErrorInExecutingStrongAlcoholOperation, 
                                                            $"{UIResources.CouldNotSendExciseStatusData}");
            }
        }
        
        /// <summary>
        /// Returns null whenever errorMessages is non-empty, so callers must check for null.
        /// </summary>
        public List<IStrongAlcoholProductForBottling> GetOpenForBottlingData(out ICollection<string> errorMessages)
        {
            var config = deps.ConfigService.Value.GetConfig();
            var menuItemProductInfosToSearch = deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos();

            // Errors start from the config check and can only grow below.
            errorMessages = config.GetStrongAlcoholConfigErrors();

            var products = menuItemProductInfosToSearch
                .WhereProductAvailableInPlugin(config.IsShowProductsWithoutDishes, 
                                               deps.OpenForBottlingDbOperations.Value.GetCocktailDishesInUse(config), 
                                               GetProductIdsSoldAsProductInOrders(menuItemProductInfosToSearch))
                .OrderBy(i => i.RawProductName)
                .ToList();

            if (!products.Any())
            {
                // An empty product list is treated as a configuration error, so the method returns
                // null rather than an empty list.
                errorMessages.Add(UIResources.StrongAlcoholProductsNotConfiguredError);
            }

            if (errorMessages.Any())
            {
                deps.Log.Value.Info($"Errors in strong alcohol products configuration: {string.Join(Environment.NewLine, errorMessages)}");
                return null;
            }

            // Volume is multiplied by 1000 and truncated: 0.5 gives 500, and 0.3333 gives 333.
            return products
                .Select(i => (IStrongAlcoholProductForBottling)new StrongAlcoholProductForBottling(i.RawProductId, i.RawProductName, (int)(i.Volume * 1000)))
                .ToList();
        }

        private HashSet<Guid> GetProductIdsSoldAsProductInOrders(IEnumerable<IMenuItemProductInfoEntityItem> rows)
        {
            // When products without dishes are shown, sold-as-product ids are not needed, so an
            // empty set is returned without scanning orders.
            if (deps.ConfigService.Value.GetConfig().IsShowProductsWithoutDishes)
            {
                return new HashSet<Guid>();
            }
                
            // The null-conditional operators pass null to the calculator if either lazy dependency
            // is missing.
            return StrongAlcoholOrderVolumeCalculator.GetProductIdsSoldAsProductInOpenOrders(deps.PluginOperations?.Value, rows, deps.Log?.Value);
        }
    }
}
