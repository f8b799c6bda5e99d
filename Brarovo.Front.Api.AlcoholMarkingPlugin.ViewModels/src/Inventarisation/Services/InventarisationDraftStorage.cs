/*
 * Saves the inventarisation screen's draft for one owner terminal through a database-operations
 * object that is fetched from a factory on each call. When the screen has no products the snapshot
 * is cleared; otherwise the products are turned into product and bottle rows by
 * InventarisationDraftSnapshot.CreateRows, and those rows replace the stored ones. Each of the
 * three public methods catches every exception and reports a DraftWriteOutcome. The result is
 * Written on success, LockLost when the database call returns false, NoConnection when the
 * exception is recognised as the main terminal being unavailable, and Failed otherwise.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using DraftWriteOutcome = Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services.DraftWriteOutcome;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// The only place in the screen ViewModel that handles saving, clearing and removing the inventarisation draft:
    /// snapshot assembly from the in-memory state, writing rows to the database and logging.
    /// </summary>
    internal sealed class InventarisationDraftStorage
    {
        /// <summary>
        /// This is a factory rather than an instance because it is invoked inside each try block,
        /// so an exception raised while obtaining the operations object is caught and classified
        /// like a write failure.
        /// </summary>
        private readonly Func<IInventarisationDraftDbOperations> draftOperations;
        /// <summary>
        /// The logger is fetched again for every log line; no logger instance is kept between
        /// calls.
        /// </summary>
        private readonly Func<ILogAlcoholMarkingPlugin> log;

        public InventarisationDraftStorage(Func<IInventarisationDraftDbOperations> draftOperations, Func<ILogAlcoholMarkingPlugin> log)
        {
            this.draftOperations = draftOperations;
            this.log = log;
        }

        /// <summary>
        /// Saves the current screen in-memory state as a snapshot of the terminal's inventarisation draft.
        /// If there is no connection to the main terminal, returns that result (the caller decides what to show).
        /// An empty product list — the snapshot is cleared: after the clear there is nothing to restore.
        /// </summary>
        public DraftWriteOutcome SaveScreenState(Guid ownerTerminalId, IReadOnlyCollection<IInventariseProduct> screenProducts)
        {
            try
            {
                // One operations object serves both the clear branch and the replace branch of
                // this call.
                IInventarisationDraftDbOperations operations = draftOperations.Invoke();

                // An empty screen takes the clear path and never reaches CreateRows or
                // ReplaceInventarisationDraft.
                if (!screenProducts.Any())
                {
                    log.Invoke().Info("Save draft: the product list is empty, clearing the draft snapshot.");
                    if (!operations.ClearInventarisationDraft(ownerTerminalId))
                    {
                        // A false return from the database call, rather than an exception, is the
                        // only way to reach LockLost; the operation text names the clear so it can
                        // be told apart from a failed replace.
                        return new DraftWriteOutcome(DraftWriteResult.LockLost, "clearing the draft (the product list is empty)");
                    }
                    log.Invoke().Info("Draft snapshot cleared (the product list is empty).");
                    return new DraftWriteOutcome(DraftWriteResult.Written, "saving the draft");
                }

                (List<IInventarisationDraftProductEntityItem> draftProducts, List<IInventarisationDraftBottleEntityItem> draftBottles)
                    = InventarisationDraftSnapshot.CreateRows(screenProducts);

                // The counts come from CreateRows: a product with three bottles where only bottles
                // 1 and 3 have a volume gives one product row with BottleCount 2 and two bottle
                // rows numbered 1 and 2, so this logs 1 product(s), 2 bottle(s).
                log.Invoke().Info($"Saving the draft: {draftProducts.Count} product(s), {draftBottles.Count} bottle(s) with an entered volume.");

                // Product rows and bottle rows go to the database in a single call; on false
                // nothing more is logged here, and the outcome text carries both counts for the
                // caller's message.
                if (!operations.ReplaceInventarisationDraft(ownerTerminalId, draftProducts, draftBottles))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, $"saving the draft ({draftProducts.Count} product(s), {draftBottles.Count} bottle(s))");
                }
                log.Invoke().Info("Draft snapshot saved.");
                return new DraftWriteOutcome(DraftWriteResult.Written, "saving the draft");
            }
            catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                // This filtered clause is tried before the general one, so a lost connection
                // yields NoConnection and any other exception yields Failed; neither is rethrown.
                log.Invoke().Error(
                    "Failed to save inventarisation draft: no connection to the main terminal. The screen state is saved after the connection is restored.",
                    e);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, "saving the draft");
            }
            catch (Exception e)
            {
                log.Invoke().Error("Failed to save inventarisation draft. The work continues, but the last change may be absent in the draft.", e);
                return new DraftWriteOutcome(DraftWriteResult.Failed, "saving the draft");
            }
        }

        /// <summary>
        /// Clears the draft snapshot after a successful save of an inventarisation that confirms the full list of products.
        /// </summary>
        public DraftWriteOutcome ClearAfterInventarisation(Guid ownerTerminalId)
        {
            try
            {
                log.Invoke().Info("Clearing the draft snapshot.");
                // There is no product-list check here: the clear for the given terminal always
                // runs.
                if (!draftOperations.Invoke().ClearInventarisationDraft(ownerTerminalId))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, "clearing the draft after the full inventarisation");
                }
                log.Invoke().Info("Draft snapshot cleared.");
                return new DraftWriteOutcome(DraftWriteResult.Written, "clearing the draft after the full inventarisation");
            }
            catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                log.Invoke().Error(
                    "Failed to clear the inventarisation draft snapshot: no connection to the main terminal. The empty screen state is saved after the connection is restored.",
                    e);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, "clearing the draft after the full inventarisation");
            }
            catch (Exception e)
            {
                log.Invoke().Error("Failed to clear the inventarisation draft snapshot.", e);
                return new DraftWriteOutcome(DraftWriteResult.Failed, "clearing the draft after the full inventarisation");
            }
        }

        /// <summary>
        /// Removes one product (and all of its bottles) from the draft snapshot after a partial inventarisation of that product.
        /// </summary>
        public DraftWriteOutcome RemoveProduct(Guid ownerTerminalId, Guid productId)
        {
            // The description is built before the try so that every outcome, including the failure
            // ones, carries the same text with the product id.
            string operation = $"removing product '{productId}' from the draft";
            try
            {
                // Unlike the save path, nothing is logged before this call, so a LockLost result
                // leaves no log line from this class.
                if (!draftOperations.Invoke().RemoveInventarisationDraftProduct(ownerTerminalId, productId))
                {
                    return new DraftWriteOutcome(DraftWriteResult.LockLost, operation);
                }
                log.Invoke().Info($"Product '{productId}' removed from the draft.");
                return new DraftWriteOutcome(DraftWriteResult.Written, operation);
            }
            catch (Exception e) when (MainTerminalConnectionHelper.IsMainTerminalUnavailable(e))
            {
                log.Invoke().Error($"Failed to remove product '{productId}' from the draft: no connection to the main terminal. The screen state (without the product) is saved after the connection is restored.", e);
                return new DraftWriteOutcome(DraftWriteResult.NoConnection, operation);
            }
            catch (Exception e)
            {
                log.Invoke().Error($"Failed to remove product '{productId}' from the draft.", e);
                return new DraftWriteOutcome(DraftWriteResult.Failed, operation);
            }
        }
    }
}
