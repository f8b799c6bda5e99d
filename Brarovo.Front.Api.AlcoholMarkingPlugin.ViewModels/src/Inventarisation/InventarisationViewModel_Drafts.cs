/*
 * Writes and restores the inventarisation draft and performs the write-off of one product. Each
 * draft write path (save, remove a product, clear) checks the same guards in the same order. It
 * refuses when the lock is lost, postpones when the main terminal is unreachable by setting
 * hasDraftChangesNotSavedWithoutMainTerminal, and lets ResolveUnconfirmedWriteOffsBeforeDraftWrite
 * take over when it yields a result. Only then does it call draftStorage, and each outcome goes to
 * OnDraftWritten. RestoreDraft and LoadProductsFromDraft rebuild the on-screen list from the
 * stored snapshot. Inventarise computes the volume to write off, spreads it over open bottles
 * oldest first, blocks it, and hands the result to SendWrittenOffVolumesToEgais.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    public sealed partial class InventarisationViewModel
    {
        /// <summary>
        /// Сохраняет текущее состояние экранной коллекции товаров в черновик.
        /// Возвращает true, если запись выполнена успешно или завершилась ошибкой записи,
        /// и false, если блокировка черновика потеряна или нет соединения с главным терминалом.
        /// </summary>
        private bool SaveDraft()
        {
            // Written and Failed both give true; every other result, such as LockLost or
            // NoConnection, gives false.
            var writeResult = SaveDraftWithResult();

            return writeResult == DraftWriteResult.Written || writeResult == DraftWriteResult.Failed;
        }

        /// <summary>
        /// Сохраняет текущее состояние экранной коллекции товаров в черновик и возвращает результат записи.
        /// Если блокировка черновика потеряна, черновик не перезаписывается. Если соединение с главным
        /// терминалом потеряно, запись откладывается до восстановления соединения.
        /// Перед записью обрабатываются неподтверждённые списания.
        /// </summary>
        private DraftWriteResult SaveDraftWithResult()
        {
            // The lock check comes before the connection check. With both flags set, the result is
            // LockLost and the pending-changes flag is not touched.
            if (isLockLost)
            {
                deps.Log.Value.Warn(
                    $"Save draft is skipped: the inventarisation draft lock was already lost by terminal '{lockOwnerTerminalId}'. The draft belongs to another terminal and is not overwritten.");
                return DraftWriteResult.LockLost;
            }

            if (isMainTerminalUnavailable)
            {
                // Состояние экрана будет записано после восстановления соединения.
                hasDraftChangesNotSavedWithoutMainTerminal = true;
                deps.Log.Value.Warn(
                    "Save draft is skipped: no connection to the main terminal. The screen state is saved after the connection is restored.");
                return DraftWriteResult.NoConnection;
            }

            // A non-null result means the unconfirmed write-offs produced the outcome. In that
            // case this call does not write the screen state.
            var unconfirmedOperationResult = ResolveUnconfirmedWriteOffsBeforeDraftWrite("saving the draft");
            if (unconfirmedOperationResult.HasValue)
            {
                var operationOutcome = unconfirmedOperationResult.Value;
                OnDraftWritten(operationOutcome);
                return operationOutcome.Result;
            }

            // The whole current InventariseProducts list is written under lockOwnerTerminalId,
            // replacing the stored screen state.
            var outcome = draftStorage.SaveScreenState(lockOwnerTerminalId, InventariseProducts);
            // OnDraftWritten acts only on LockLost and NoConnection. Written and Failed are
            // returned unchanged to the caller.
            OnDraftWritten(outcome);

            return outcome.Result;
        }

        /// <summary>
        /// Восстанавливает товары и объёмы бутылок из черновика и показывает их пользователю.
        /// Если черновик пуст, ничего не восстанавливается.
        /// </summary>
        private void RestoreDraft()
        {
            var draftDbOperations = deps.InventarisationDraftDbOperations.Value;
            var draftProducts = draftDbOperations.GetInventarisationDraftProducts();

            deps.Log.Value.Info($"Restoring the inventarisation draft: the snapshot has {draftProducts.Count} product(s).");

            // An empty snapshot leaves InventariseProducts untouched, and the bottle rows are read
            // only when there are products to attach them to.
            if (!draftProducts.Any())
            {
                deps.Log.Value.Info("The draft snapshot is empty. Nothing to restore, showing the start screen.");
                return;
            }

            var draftBottles = draftDbOperations.GetInventarisationDraftBottles();
            LoadProductsFromDraft(draftProducts, draftBottles);
        }

        /// <summary>
        /// Заполняет экранную коллекцию товаров содержимым черновика. Товары, которых нет среди
        /// доступных товаров и в номенклатуре, тоже показываются, а пользователю при необходимости
        /// задаётся вопрос о них.
        /// Возвращает идентификаторы и названия недоступных товаров.
        /// </summary>
        private (List<Guid> unavailableProductIds, List<string> unavailableProductNames) LoadProductsFromDraft(
            IReadOnlyList<IInventarisationDraftProductEntityItem> draftProducts,
            IReadOnlyList<IInventarisationDraftBottleEntityItem> draftBottles,
            bool isAskAboutUnavailableProducts = true)
        {
            var strongAlcoholProducts = productAvailability.GetAvailableProducts();
            var nomenclature = productAvailability.GetNomenclature();
            var unavailableProductIds = new List<Guid>();
            var unavailableProductNames = new List<string>();

            // The list is cleared first, so afterwards it holds exactly the draft's products, in
            // draft order.
            InventariseProducts.Clear();

            foreach (var draftProduct in draftProducts)
            {
                // Resolve checks the product against available products and nomenclature and
                // supplies the display name. Unavailable products are still added to the list and
                // are only recorded for the question below.
                var (isProductAvailable, name) = InventarisationProductAvailability.Resolve(draftProduct, strongAlcoholProducts, nomenclature);
                if (!isProductAvailable)
                {
                    unavailableProductIds.Add(draftProduct.ProductId);
                    unavailableProductNames.Add(name);
                }

                // CreateBottles picks this product's rows out of the shared bottle list read for
                // all products.
                var bottles = InventarisationDraftSnapshot.CreateBottles(draftProduct, draftBottles);
                InventariseProducts.Add(new InventariseProduct
                {
                    Id = draftProduct.ProductId,
                    Name = name,
                    BottleVolumes = bottles
                });
            }

            // The list view is switched on only when at least one product came from the draft.
            IsShowInventariseProducts = InventariseProducts.Any();

            if (InventariseProducts.Any())
            {
                // Bottle totals are recomputed only for a non-empty list.
                ReSumBottlesCount(true);
            }

            deps.Log.Value.Info(
                $"Draft products loaded: {InventariseProducts.Count} product(s), {draftBottles.Count} bottle row(s) read from the working snapshot.");

            if (unavailableProductNames.Any())
            {
                deps.Log.Value.Warn(
                    $"The draft contains {unavailableProductNames.Count} unavailable product(s): {string.Join(", ", unavailableProductNames)}.");

                // Callers passing false receive the unavailable ids and names without the user
                // being asked.
                if (isAskAboutUnavailableProducts)
                {
                    AskAboutUnavailableDraftProducts(unavailableProductIds, unavailableProductNames, null, false);
                }
            }

            // Both lists are filled in the same loop step, so entry i of the ids and entry i of
            // the names refer to the same draft product.
            return (unavailableProductIds, unavailableProductNames);
        }

        /// <summary>
        /// Удаляет товар из черновика и возвращает результат записи. Если блокировка черновика
        /// потеряна, удаление не выполняется. Если соединение с главным терминалом потеряно,
        /// удаление откладывается до восстановления соединения.
        /// </summary>
        private DraftWriteResult TryRemoveDraftProduct(Guid productId)
        {
            // The same guard order as in SaveDraftWithResult applies: lock loss first, then
            // missing connection.
            if (isLockLost)
            {
                deps.Log.Value.Warn(
                    $"Removing product '{productId}' from the draft is skipped: the inventarisation draft lock was already lost by terminal '{lockOwnerTerminalId}'.");
                return DraftWriteResult.LockLost;
            }

            if (isMainTerminalUnavailable)
            {
                // Состояние экрана без товара будет записано после восстановления соединения.
                hasDraftChangesNotSavedWithoutMainTerminal = true;
                deps.Log.Value.Warn(
                    $"Removing product '{productId}' from the draft is postponed: no connection to the main terminal. The screen state (without the product) is saved after the connection is restored.");
                return DraftWriteResult.NoConnection;
            }

            var unconfirmedOperationResult =
                ResolveUnconfirmedWriteOffsBeforeDraftWrite($"removing product '{productId}' from the draft");
            if (unconfirmedOperationResult.HasValue)
            {
                var operationOutcome = unconfirmedOperationResult.Value;
                OnDraftWritten(operationOutcome);
                return operationOutcome.Result;
            }

            // Only this product's entry is removed from the stored draft, again under
            // lockOwnerTerminalId.
            var outcome = draftStorage.RemoveProduct(lockOwnerTerminalId, productId);
            OnDraftWritten(outcome);
            return outcome.Result;
        }

        /// <summary>
        /// Очищает снимок черновика после полной инвентаризации. Возвращает false, если блокировка
        /// черновика потеряна. Если соединение с главным терминалом потеряно, очистка откладывается
        /// до восстановления соединения.
        /// </summary>
        private bool ClearDraftSnapshot()
        {
            if (isLockLost)
            {
                deps.Log.Value.Warn(
                    $"Clearing the draft snapshot is skipped: the inventarisation draft lock was already lost by terminal '{lockOwnerTerminalId}'.");
                return false;
            }

            if (isMainTerminalUnavailable)
            {
                // Пустое состояние экрана будет записано после восстановления соединения.
                hasDraftChangesNotSavedWithoutMainTerminal = true;
                deps.Log.Value.Warn(
                    "Clearing the draft snapshot is postponed: no connection to the main terminal. The empty screen state is saved after the connection is restored.");
                // A postponed clear returns true, unlike lock loss, because the empty screen state
                // is to be written once the connection returns.
                return true;
            }

            var unconfirmedOperationResult =
                ResolveUnconfirmedWriteOffsBeforeDraftWrite("clearing the draft after the full inventarisation");
            if (unconfirmedOperationResult.HasValue)
            {
                OnDraftWritten(unconfirmedOperationResult.Value);
                // This returns true whatever the unconfirmed outcome was, even LockLost, although
                // OnDraftWritten still reacts to it.
                return true;
            }

            var outcome = draftStorage.ClearAfterInventarisation(lockOwnerTerminalId);
            OnDraftWritten(outcome);

            // Only LockLost gives false. NoConnection and Failed count as success for the caller.
            return outcome.Result != DraftWriteResult.LockLost;
        }

        /// <summary>
        /// Обрабатывает результат записи черновика: при потере блокировки сообщает об отказе
        /// изменения, при потере соединения запоминает несохранённые изменения и обрабатывает
        /// потерю соединения с главным терминалом.
        /// </summary>
        private void OnDraftWritten(DraftWriteOutcome outcome)
        {
            // Written and Failed need no action here and fall through the switch.
            switch (outcome.Result)
            {
                case DraftWriteResult.LockLost:
                    OnDraftChangeRejected(outcome.Operation);
                    break;
                case DraftWriteResult.NoConnection:
                    // The flag is set again here because storage itself can report NoConnection
                    // even when isMainTerminalUnavailable was false before the call.
                    hasDraftChangesNotSavedWithoutMainTerminal = true;
                    HandleMainTerminalConnectionLost(outcome.Operation, false, false);
                    break;
            }
        }

        /// <summary>
        /// Удаляет из экранной коллекции товаров переданные обработанные товары.
        /// </summary>
        private void RemoveInventarisedProductsFromList(
            IReadOnlyCollection<IInventariseProduct> inventarisedProducts)
        {
            foreach (var item in inventarisedProducts)
            {
                InventariseProducts.Remove(item);
            }
        }

        /// <summary>
        /// Выполняет списание алкогольной продукции введенного объема и формирует содержимое перезагрузки остатков.
        /// </summary>
        internal void Inventarise(decimal enteredVolume, Tuple<Guid, string> product, out string message,
            out bool isSuccess, out bool hasErrors)
        {
            // The outputs start as no success and no errors, so any return that sets none of them
            // reports neither.
            message = string.Empty;
            isSuccess = false;
            hasErrors = false;

            // IsActiveInFront is refreshed for this product's stamps before the filter below reads
            // it.
            deps.StrongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(new[] { product.Item1 });
            
            deps.Log.Value.Info($"Volume for inventarisation: {enteredVolume}, for product {product.Item2}");

            // Only active bottles of this product with remaining volume are kept, ordered by
            // opening date. This order decides which bottles are written off first.
            var dbOpenForBottling = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x =>
                    x.ProductId == product.Item1 && x.IsActiveInFront && x.ContainsAvailableVolume())
                .OrderBy(x => x.OpeningDate).ToList();

            if (!dbOpenForBottling.Any())
            {
                deps.Log.Value.Error($"No available volume found for product: {product.Item2}");
                message = string.Format(UIResources.NoVolumeForProductFound, product.Item2);
                return;
            }

            var anyAvailableVolume = dbOpenForBottling.Sum(x => x.GetAvailableVolume());
            deps.Log.Value.Info($"Available volume: {anyAvailableVolume} liters");
            // With a total of zero or less, the product is removed from the draft without a
            // write-off and is reported as a success.
            if (anyAvailableVolume <= 0.0m)
            {
                deps.Log.Value.Info(
                    $"Available volume is {anyAvailableVolume} liters. Nothing to inventarise.");
                RemoveInventarisedProductFromDraftWithoutWriteOff(product);
                message = string.Format(UIResources.InventarisedProductSuccessfully, product.Item2);
                isSuccess = true;
                return;
            }

            // Введённый объём задан в миллилитрах, доступный объём — в литрах.
            decimal transferredToCocktailsVolume;
            // An entered 0 sends the whole remaining volume to cocktails. Otherwise, for example,
            // 0.7 L available and 250 ml entered gives 0.7 - 0.25 = 0.45 L to write off.
            if (enteredVolume == 0.0m)
            {
                deps.Log.Value.Info($"Moving all available volume into cocktails.");
                transferredToCocktailsVolume = anyAvailableVolume;
            }
            else
            {
                transferredToCocktailsVolume =
                    anyAvailableVolume - (enteredVolume / 1000m);
            }
            
            // Entering more than is available, for example 800 ml against 0.7 L (giving -0.1), is
            // still a success with no write-off.
            if (transferredToCocktailsVolume < 0.0m)
            {
                deps.Log.Value.Info(
                    $"Entered volume {enteredVolume} ml exceeds the effective available balance ({anyAvailableVolume * 1000m} ml). There is nothing to write off as cocktails.");
                RemoveInventarisedProductFromDraftWithoutWriteOff(product);
                message = string.Format(UIResources.InventarisedProductSuccessfully, product.Item2);
                isSuccess = true;
                return;
            }

            // An exact match, for example 700 ml against 0.7 L, likewise removes the product with
            // no write-off.
            if (transferredToCocktailsVolume == 0.0m)
            {
                deps.Log.Value.Info(
                    $"Entered volume {enteredVolume} ml equals the effective available balance. There is nothing to write off as cocktails.");
                RemoveInventarisedProductFromDraftWithoutWriteOff(product);
                message = string.Format(UIResources.InventarisedProductSuccessfully, product.Item2);
                isSuccess = true;
                return;
            }

            var distributionVolumes = new List<(string exciseStamp, decimal volume)>();
            // Bottles are drained in opening order until the amount is used up. For example, with
            // bottles of 0.3 and 0.5 L and 0.45 L to write off, the first gives 0.3 (0.15 left)
            // and the second gives 0.15.
            foreach (var bottle in dbOpenForBottling)
            {
                if (transferredToCocktailsVolume <= 0.0m)
                {
                    break;
                }

                var bottleAvailableVolume = bottle.GetAvailableVolume();
                // The comparison is strict, so a bottle holding exactly the remaining amount takes
                // the else branch and ends the distribution.
                if (bottleAvailableVolume - transferredToCocktailsVolume < 0.0m)
                {
                    transferredToCocktailsVolume -= bottleAvailableVolume;
                    distributionVolumes.Add((bottle.ExciseStamp, bottleAvailableVolume));
                }
                else
                {
                    distributionVolumes.Add((bottle.ExciseStamp, transferredToCocktailsVolume));
                    transferredToCocktailsVolume = 0.0m;
                }
            }

            // One timestamp is shared by the blocking call, the unconfirmed record and the sending
            // step.
            var writeOffTime = DateTime.Now;

            if (!distributionVolumes.Any())
            {
                return;
            }

            // Only the tuple field names change; the stamps and volumes are the same as in
            // distributionVolumes.
            var volumesToBlock = distributionVolumes
                .Select(x => (stamp: x.exciseStamp, write: x.volume))
                .ToList();

            // Bottle rows for every stamp in the list are read before the blocking call, and this
            // same snapshot is passed to both the unconfirmed record and the sending step.
            var consumedBottles = deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => volumesToBlock.Any(y => y.stamp == x.ExciseStamp))
                .ToList();
            try
            {
                // Blocking the volumes and removing the product from the draft are done in a
                // single call.
                deps.InventarisationDraftDbOperations.Value.BlockInventarisedVolumesAndRemoveDraftProduct(
                    product.Item1,
                    volumesToBlock,
                    writeOffTime);
            }
            catch (Exception e) when(MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                // On a main-terminal connection error, the write-off is remembered as unconfirmed
                // and the exception is rethrown to the caller.
                RememberUnconfirmedWriteOff(product, volumesToBlock, writeOffTime, consumedBottles);
                throw;
            }
            catch (Exception e)
            {
                // Any other error ends with hasErrors set and a message built, isSuccess stays
                // false, and nothing is sent.
                deps.Log.Value.Error($"Fatal exception during inventarisation for product '{product.Item2}': {e.ExceptionMessages()}");
                hasErrors = true;
                message =
                    string.Join(
                        Environment.NewLine,
                        BuildExciseStampsErrorMessages(new[] { (UIResources.CouldNotInventariseDueToFatalError, product.Item2) }));
                return;
            }

            // The sending step sets all three outputs, replacing the defaults set at the top.
            SendWrittenOffVolumesToEgais(product, distributionVolumes, volumesToBlock, consumedBottles,
                writeOffTime, out message, out isSuccess, out hasErrors);
        }
    }
}
