/*
 * Writes, clears and prunes the inventory draft through the database operations, keyed by an owner
 * terminal id, and turns every attempt into a DraftWriteOutcome instead of throwing.
 * SaveScreenState converts the screen products with InventarisationDraftSnapshot.CreateRows and
 * replaces the draft, or clears the draft when the list is empty. ClearAfterInventarisation and
 * RemoveProduct each make a single clear or remove call. All three methods map a false database
 * return to LockLost and a true return to Written. They map an exception that counts as
 * main-terminal unavailability to NoConnection and any other exception to Failed, and each outcome
 * carries a text naming the operation.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Запись и очистка черновика инвентаризации. Ошибки записи перехватываются и не прерывают работу
    /// (черновик — страховка). Потеря связи с главным компьютером (<see cref="MainTerminalConnectionHelper.IsMainTerminalUnavailable"/>)
    /// выделена в отдельный результат <see cref="DraftWriteOutcome.Result"/> == <see cref="DraftWriteResult.NoConnection"/>.
    /// </summary>
    internal sealed class InventarisationDraftStorage
    {
        /// <summary>
        /// These are factories rather than instances. Each method invokes them at the point of use,
        /// so the operations and logger objects come from the factory on each call.
        /// </summary>
        private readonly Func<IInventarisationDraftDbOperations> draftOperations;
        private readonly Func<ILogAlcoholMarkingPlugin> log;

        /// <summary>
        /// Создает экземпляр класса <see cref="InventarisationDraftStorage"/>.
        /// </summary>
        /// <param name="draftOperations">Фабрика операций БД с черновиком инвентаризации.</param>
        /// <param name="log">Фабрика логгера.</param>
        public InventarisationDraftStorage(
            Func<IInventarisationDraftDbOperations> draftOperations,
            Func<ILogAlcoholMarkingPlugin> log)
        {
            this.draftOperations = draftOperations;
            this.log = log;
        }

        /// <summary>
        /// Перезаписывает черновик текущим состоянием экрана: в черновик попадают только бутылки с заполненным объемом.
        /// Пустой список товаров полностью очищает черновик. Метод сам ловит любые ошибки записи; результат
        /// <see cref="DraftWriteOutcome.Result"/> == <see cref="DraftWriteResult.NoConnection"/> только при потере связи с главным компьютером.
        /// </summary>
        public DraftWriteOutcome SaveScreenState(Guid ownerTerminalId, IReadOnlyCollection<IInventariseProduct> screenProducts)
        {
            try
            {
                // The operations are fetched inside the try, so an exception from the factory
                // itself becomes a NoConnection or Failed outcome instead of escaping.
                var inventarisationDraftDbOperations = draftOperations();

                // An empty screen clears the draft instead of writing empty row lists.
                if (screenProducts.Count == 0)
                {
                    log().Info("Save draft: the product list is empty, clearing the draft snapshot.");

                    // A false return from the database call is reported as LockLost rather than as
                    // an exception, and the success log below is skipped.
                    if (!inventarisationDraftDbOperations.ClearInventarisationDraft(ownerTerminalId))
                    {
                        return new DraftWriteOutcome(DraftWriteResult.LockLost, "clearing the draft (the product list is empty)");
                    }

                    log().Info("Draft snapshot cleared (the product list is empty).");
                    return new DraftWriteOutcome(DraftWriteResult.Written, "saving the draft");
                }

                // Only bottles with a volume become rows, so the logged bottle count can be lower
                // than the number on screen; for example, 2 of 3 when one volume is empty.
                var (draftProducts, draftBottles) = InventarisationDraftSnapshot.CreateRows(screenProducts);
                log().Info($"Saving the draft: {draftProducts.Count} product(s), {draftBottles.Count} bottle(s) with an entered volume.");

                // The product and bottle lists are passed together in one call. The LockLost text
                // records the row counts that were attempted.
                if (!inventarisationDraftDbOperations.ReplaceInventarisationDraft(ownerTerminalId, draftProducts, draftBottles))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, $"saving the draft ({draftProducts.Count} product(s), {draftBottles.Count} bottle(s))");
                }

                log().Info("Draft snapshot saved.");
                return new DraftWriteOutcome(DraftWriteResult.Written, "saving the draft");
            }
            catch (Exception exception) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(exception))
            {
                // This is reached only when IsMainTerminalUnavailable accepts the exception. The
                // filtered clause comes before the general catch, so connection loss is never
                // reported as Failed.
                log().Error("Failed to save inventarisation draft: no connection to the main terminal. The screen state is saved after the connection is restored.", exception);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, "saving the draft");
            }
            catch (Exception exception)
            {
                // Any other exception, such as one thrown while building the snapshot rows, ends
                // here as Failed instead of reaching the caller.
                log().Error("Failed to save inventarisation draft. The work continues, but the last change may be absent in the draft.", exception);
                return new DraftWriteOutcome(DraftWriteResult.Failed, "saving the draft");
            }
        }

        /// <summary>
        /// Полностью очищает черновик после инвентаризации.
        /// <see cref="DraftWriteOutcome.Result"/> == <see cref="DraftWriteResult.NoConnection"/> только при потере связи с главным компьютером.
        /// </summary>
        public DraftWriteOutcome ClearAfterInventarisation(Guid ownerTerminalId)
        {
            try
            {
                log().Info("Clearing the draft snapshot.");

                // Clears the whole draft for the owner terminal. All four outcomes of this method
                // use the same operation text.
                if (!draftOperations().ClearInventarisationDraft(ownerTerminalId))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, "clearing the draft after the full inventarisation");
                }

                log().Info("Draft snapshot cleared.");
                return new DraftWriteOutcome(DraftWriteResult.Written, "clearing the draft after the full inventarisation");
            }
            catch (Exception exception) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(exception))
            {
                log().Error("Failed to clear the inventarisation draft snapshot: no connection to the main terminal. The empty screen state is saved after the connection is restored.", exception);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, "clearing the draft after the full inventarisation");
            }
            catch (Exception exception)
            {
                log().Error("Failed to clear the inventarisation draft snapshot.", exception);
                return new DraftWriteOutcome(DraftWriteResult.Failed, "clearing the draft after the full inventarisation");
            }
        }

        /// <summary>
        /// Удаляет из черновика один товар, убранный с экрана; остальные товары не затрагиваются.
        /// <see cref="DraftWriteOutcome.Result"/> == <see cref="DraftWriteResult.NoConnection"/> только при потере связи с главным компьютером.
        /// </summary>
        public DraftWriteOutcome RemoveProduct(Guid ownerTerminalId, Guid productId)
        {
            // Built before the try so every outcome, including both catch paths, carries the same
            // text with the product id.
            string operation = $"removing product '{productId}' from the draft";

            try
            {
                // Only this product is targeted. A false return becomes LockLost and skips the
                // success log.
                if (!draftOperations().RemoveInventarisationDraftProduct(ownerTerminalId, productId))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, operation);
                }

                log().Info($"Product '{productId}' removed from the draft.");
                return new DraftWriteOutcome(DraftWriteResult.Written, operation);
            }
            catch (Exception exception) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(exception))
            {
                log().Error($"Failed to remove product '{productId}' from the draft: no connection to the main terminal. The screen state (without the product) is saved after the connection is restored.", exception);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, operation);
            }
            catch (Exception exception)
            {
                log().Error($"Failed to remove product '{productId}' from the draft.", exception);
                return new DraftWriteOutcome(DraftWriteResult.Failed, operation);
            }
        }
    }
}
