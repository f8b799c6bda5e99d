/*
 * Writes one product's inventoried cocktail volumes off to EGAIS and reports the outcome as a
 * single user message. The main method converts volumes to millilitres and queues them. It then
 * sorts each failure kind into blocked volumes, stamps marked inactive in front, and grouped error
 * texts. If any volumes are still written off, it sends the written-off status for stamps that
 * have just run dry. The caller receives the message, a success flag and an error flag through out
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        /// <summary>
        /// Entries in cocktailsVolume and volumesToBlock are (excise stamp, volume in litres)
        /// pairs, and cocktailsVolume is changed in place. When the method returns, it holds only
        /// the entries treated as written off, and isSuccess is true exactly when it is non-empty.
        /// </summary>
        private void SendWrittenOffVolumesToEgais(Tuple<Guid, string> product,
            List<(string, decimal)> cocktailsVolume,
            IReadOnlyList<(string, decimal)> volumesToBlock,
            IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings,
            DateTime now,
            out string message,
            out bool isSuccess,
            out bool hasErrors)
        {
            message = string.Empty;
            isSuccess = false;
            var errors = new List<(string error, string exciseStamp)>();
            // Declared outside the try so both catch blocks can see it. It stays null unless the
            // queueing call assigned it before it returned or threw.
            HashSet<string> processedStamps = null;

            try
            {
                // Converts litres to whole millilitres by truncation, for example 0.05 becomes 50
                // and 0.0505 becomes 50.
                var cocktails = cocktailsVolume
                    .Select(x => (exciseStamp: x.Item1,
                        volume: (int?)(x.Item2 * 1000))) //  пересчитываем литры обратно в мл для записи в EgaisWriteOffReport
                    .ToList();
                AddCocktailVolumesIntoQueue(cocktails, null, now, out processedStamps);
            }
            catch (EgaisDataException ex)
            {
                deps.Log.Value.Error("EgaisDataException caught during inventarisation: " + ex.ExceptionMessages());
                var notFoundExciseStamps = new List<string>();
                var cocktailsToBlock = new List<(string exciseStamp, decimal volume)>();
                
                // Each of the four checks works the same way. It adds one error text, moves the
                // matching stamps' volumes out of cocktailsVolume into cocktailsToBlock, and
                // remembers the stamps for deactivation.
                if (ex.ExciseStamps != null && ex.ExciseStamps.Any())
                {
                    // Every error entry records product.Item2 in the exciseStamp slot, so the
                    // grouped message lists that value under each error text.
                    errors.Add((UIResources.ExciseStampInFrontNotFound, product.Item2));
                    cocktailsToBlock.AddRange(cocktailsVolume.Where(x => ex.ExciseStamps.Contains(x.Item1)));
                    cocktailsVolume.RemoveAll(x => ex.ExciseStamps.Contains(x.Item1));

                    notFoundExciseStamps.AddRange(ex.ExciseStamps);
                }
                
                if (ex.ExciseStampsEmptyVolumes != null && ex.ExciseStampsEmptyVolumes.Any())
                {
                    errors.Add((UIResources.ExciseStampFrontEmptyVolume, product.Item2));
                    cocktailsToBlock.AddRange(cocktailsVolume.Where(x => ex.ExciseStampsEmptyVolumes.Contains(x.Item1)));
                    cocktailsVolume.RemoveAll(x => ex.ExciseStampsEmptyVolumes.Contains(x.Item1));
                    
                    notFoundExciseStamps.AddRange(ex.ExciseStampsEmptyVolumes);
                }
                if (ex.ExciseStampsAlcCodes != null && ex.ExciseStampsAlcCodes.Any())
                {
                    errors.Add((UIResources.ExciseStampFrontAlcCodeNotFound, product.Item2));
                    cocktailsToBlock.AddRange(cocktailsVolume.Where(x => ex.ExciseStampsAlcCodes.Contains(x.Item1)));
                    cocktailsVolume.RemoveAll(x => ex.ExciseStampsAlcCodes.Contains(x.Item1));
                    
                    notFoundExciseStamps.AddRange(ex.ExciseStampsAlcCodes);
                }
                // This collection holds tuples, so matching uses their first item as the stamp.
                if (ex.ExciseStampsUnequalFsrarIds != null && ex.ExciseStampsUnequalFsrarIds.Any())
                {
                    errors.Add((UIResources.ExciseStampFrontUnequalFsrarId, product.Item2));
                    cocktailsToBlock.AddRange(cocktailsVolume.Where(x =>
                        ex.ExciseStampsUnequalFsrarIds.Any(y => y.Item1 == x.Item1)));
                    cocktailsVolume.RemoveAll(x => ex.ExciseStampsUnequalFsrarIds.Any(y => y.Item1 == x.Item1));
                    
                    notFoundExciseStamps.AddRange(ex.ExciseStampsUnequalFsrarIds.Select(x => x.Item1));
                }
                if (cocktailsToBlock.Any())
                {
                    // The volumes are passed negated, so 0.5 is sent as inCocktail -0.5.
                    deps.OpenForBottlingDbOperations.Value
                        .BlockStrongAlcoholCocktailVolumes(cocktailsToBlock.Select(x => (exciseStamp: x.exciseStamp, inCocktail: -x.volume)).ToList(), now);
                }
                if (notFoundExciseStamps.Any())
                {
                    deps.Log.Value.Info("By EgaisDataException setting IsActiveInFront: False for " + string.Join(", ", notFoundExciseStamps));
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(notFoundExciseStamps, false);
                }
                // Entries the queueing call did not report as processed are also dropped, so they
                // are not counted as written off.
                if (processedStamps != null)
                {
                    cocktailsVolume.RemoveAll(x => !processedStamps.Contains(x.Item1));
                }
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Fatal exception during inventarisation for product '{product.Item2}': " + ex.ExceptionMessages());
                // If queueing failed before reporting anything, the whole volumesToBlock list is
                // blocked. Otherwise only the stamps it had not yet processed are blocked, again
                // with negated volumes.
                var volumesLeftToBlock = processedStamps != null
                    ? volumesToBlock.Where(x => !processedStamps.Contains(x.Item1)).ToList()
                    : (IReadOnlyList<(string, decimal)>)volumesToBlock;
                if (volumesLeftToBlock.Any())
                    deps.OpenForBottlingDbOperations.Value
                        .BlockStrongAlcoholCocktailVolumes(volumesLeftToBlock.Select(x => (exciseStamp: x.Item1, inCocktail: -x.Item2)).ToList(), now);
                // With no processed set nothing counts as written off, so cocktailsVolume is
                // emptied and isSuccess stays false.
                if (processedStamps != null)
                    cocktailsVolume.RemoveAll(x => !processedStamps.Contains(x.Item1));
                else
                    cocktailsVolume.Clear();
                errors.Add((UIResources.CouldNotInventariseDueToFatalError, product.Item2));
            }

            // Status data is sent only when something was written off. A failure here adds an
            // error but still leaves the product reported as inventoried.
            if (cocktailsVolume.Any())
            {
                try
                {
                    // статусы для всех акцизок устанавливаются после списания для беспроблемной обработки исключения при отправке в ЕГАИС.
                    SendExciseStatusDataToServer(beforeUpdateOpenForBottlings, now);
                }
                catch (Exception ex)
                {
                    deps.Log.Value.Error($"Error while sending excise status to server for product '{product.Item2}': " + ex.ExceptionMessages());
                    errors.Add((UIResources.CouldNotInventariseDueToFatalError, product.Item2));
                }
                deps.Log.Value.Info("Inventarised " + string.Join(Environment.NewLine, cocktailsVolume.Select(x => $"exciseStamp: {x.Item1}, cocktailVolume: {x.Item2}")));
                message = string.Format(UIResources.InventarisedProductSuccessfully, product.Item2);
                isSuccess = true;
            }

            // hasErrors is set independently of isSuccess, so both can be true together: a partial
            // write-off.
            hasErrors = errors.Any();

            var groupedErrorMessages = BuildExciseStampsErrorMessages(errors);
            if (groupedErrorMessages.Any())
            {
                var errorMessageText = string.Join(Environment.NewLine, groupedErrorMessages);
                // On success the error lines follow the success text. Otherwise they replace the
                // empty message.
                message = isSuccess
                    ? string.Join(Environment.NewLine, message, errorMessageText)
                    : errorMessageText;
            }
        }

        /// <summary>
        /// Passes an empty volume list, so the product's draft entry is removed with no volumes
        /// blocked.
        /// </summary>
        private void RemoveInventarisedProductFromDraftWithoutWriteOff(Tuple<Guid, string> product)
        {
            deps.InventarisationDraftDbOperations.Value
                .BlockInventarisedVolumesAndRemoveDraftProduct(product.Item1, Array.Empty<(string, decimal)>(), null);
        }

        /// <summary>
        /// Groups entries by error text and lists each distinct stamp in brackets. For example,
        /// (A,"x"), (A,"x"), (A,"z"), (B,"y") gives "A [x], [z]" and "B [y]". Group order follows
        /// the first appearance of each error text.
        /// </summary>
        internal static IReadOnlyList<string> BuildExciseStampsErrorMessages(IReadOnlyCollection<(string error, string exciseStamp)> errors)
        {
            return errors
                .GroupBy(e => e.error)
                .Select(g => $"{g.Key}" + " [" + string.Join("], [", g.Select(e => e.exciseStamp).Distinct()) + "]")
                .ToList();
        }

        /// <summary>
        /// Exceptions inside are logged and shown to the user rather than rethrown, so they do not
        /// propagate to the caller.
        /// </summary>
        internal void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime)
        {
            try
            {
                var config = deps.ConfigService.Value.GetConfig();
                // Without an FSRAR id no status can be built, so the user is told and nothing is
                // queued.
                if (string.IsNullOrEmpty(config.FsrarId))
                {
                    deps.Log.Value.Info("FsrarId is not set in config, cannot send excise stamps status data to server.");
                    deps.PluginOperations.Value.AddErrorMessage(
                        UIResources.ErrorInExecutingStrongAlcoholOperation,
                        UIResources.CouldNotSendExciseStatusDataCauseEmptyFSRAR);
                    return;
                }
                
                var allOpenForBottling = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts();
                if (!allOpenForBottling.Any())
                {
                    return;
                }
                
                // A default DateTime equals DateTime.MinValue, so either check falls back to the
                // current local time.
                if (statusDTime == default || statusDTime == DateTime.MinValue)
                {
                    statusDTime = DateTime.Now;
                }

                // Selects stamps that had available volume in the snapshot taken before the update
                // but have none now, meaning they became empty during this write-off.
                var exciseStatusData = allOpenForBottling
                    .Where(x => beforeUpdateOpenForBottlings.Any(y =>
                        y.ExciseStamp == x.ExciseStamp && 
                        !x.ContainsAvailableVolume() && y.ContainsAvailableVolume()
                    ))
                    .Select(x => (x.ExciseStamp, config.FsrarId, ExciseStatus.wroten_off, statusDTime))
                    .ToList();
                
                if (!exciseStatusData.Any())
                {
                    deps.Log.Value.Info("No unsent excise stamps found to send to server.");
                    return;
                }
                
                deps.Log.Value.Info($"Sending to server excise stamps status {ExciseStatus.wroten_off} data");
                deps.PluginOperations.Value.AddEgaisMarkStatusIntoQueue(exciseStatusData);
                deps.Log.Value.Info("Successfully sent to server excise stamps status data");

                // The sent flag is set only after the queue call returns. If queueing throws, the
                // flags are left unchanged.
                deps.OpenForBottlingDbOperations.Value
                    .UpdateExciseStampsIsSentToServer(
                        exciseStatusData.Select(x => x.ExciseStamp).ToList(),
                        isSentToServer: true);
                deps.Log.Value.Info("Successfully updated local db");
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Error while SendExciseStatusDataToServer.", ex);
                deps.PluginOperations.Value.AddErrorMessage(
                    UIResources.ErrorInExecutingStrongAlcoholOperation,
                    UIResources.CouldNotSendExciseStatusData);
            }
        }
    }
}
