/*
 * Exposes inventarisation draft storage to the rest of the plugin. Each internal method passes one
 * call on deps.InventarisationDraftDbOperations to ExecuteOperation, together with its own name,
 * and returns what that yields. The lock is handled by acquire, forced takeover, renewal and
 * release. The draft contents are handled by get, replace, clear, per-product removal, and the
 * step that blocks inventarised volumes and removes the product. Static ToDto overloads turn
 * entity items into contract DTOs, and Dispose ends the object's subscriptions.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    public partial class ExternalPluginOperations : IDisposable
    {

        internal InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLock(Guid terminalId, string userName)
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.TryAcquireInventarisationDraftLock(terminalId, userName), nameof(TryAcquireInventarisationDraftLock));

        /// <summary>
        /// Takes over the lock even when another terminal holds it, passing expectedOwnerTerminalId
        /// through with the new terminal and user.
        /// </summary>
        internal InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLock(Guid terminalId, string userName, Guid expectedOwnerTerminalId)
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.ForceTakeOverInventarisationDraftLock(terminalId, userName, expectedOwnerTerminalId), nameof(ForceTakeOverInventarisationDraftLock));

        internal bool RenewInventarisationDraftLock(Guid terminalId, bool hasUserActivity)
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.RenewInventarisationDraftLock(terminalId, hasUserActivity), nameof(RenewInventarisationDraftLock));

        /// <summary>
        /// The release call yields nothing, so the lambda returns an empty byte array to give
        /// ExecuteOperation a value to pass back.
        /// </summary>
        internal byte[] ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId)
        {
            return ExecuteOperation(() =>
            {
                deps.InventarisationDraftDbOperations.Value.ReleaseInventarisationDraftLockIfOwnedBy(terminalId);
                return Array.Empty<byte>();
            }, nameof(ReleaseInventarisationDraftLockIfOwnedBy));
        }

        internal IReadOnlyList<IInventarisationDraftProductEntityItem> GetInventarisationDraftProducts()
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftProducts(), nameof(GetInventarisationDraftProducts));

        internal IReadOnlyList<IInventarisationDraftBottleEntityItem> GetInventarisationDraftBottles()
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.GetInventarisationDraftBottles(), nameof(GetInventarisationDraftBottles));

        /// <summary>
        /// Normalizes the input before storage. A null list becomes empty and null elements are
        /// dropped, so products null and bottles [b1, null] reach storage as no products and [b1].
        /// The Cast cannot fail, because both DTO types implement the entity item interfaces.
        /// </summary>
        internal bool ReplaceInventarisationDraft(Guid terminalId, List<InventarisationDraftProductDto> products, List<InventarisationDraftBottleDto> bottles)
        {
            var productEntities = (products ?? new List<InventarisationDraftProductDto>()).Where(x => x != null).Cast<IInventarisationDraftProductEntityItem>().ToList();
            var bottleEntities = (bottles ?? new List<InventarisationDraftBottleDto>()).Where(x => x != null).Cast<IInventarisationDraftBottleEntityItem>().ToList();
            // Both lists are fully built before ExecuteOperation runs, so the filtering happens
            // outside whatever that wrapper does.
            return ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.ReplaceInventarisationDraft(terminalId, productEntities, bottleEntities), nameof(ReplaceInventarisationDraft));
        }

        internal bool ClearInventarisationDraft(Guid terminalId)
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.ClearInventarisationDraft(terminalId), nameof(ClearInventarisationDraft));

        internal bool RemoveInventarisationDraftProduct(Guid terminalId, Guid productId)
                => ExecuteOperation(() => deps.InventarisationDraftDbOperations.Value.RemoveInventarisationDraftProduct(terminalId, productId), nameof(RemoveInventarisationDraftProduct));

        /// <summary>
        /// volumesIntoCocktails pairs each excise stamp with an amount and goes to storage
        /// unchanged, with lastOperationDate; the empty byte array plays the same role as in the
        /// release method.
        /// </summary>
        internal byte[] BlockInventarisedVolumesAndRemoveDraftProduct(Guid productId, IReadOnlyList<(string exciseStamp, decimal amount)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            return ExecuteOperation(() =>
            {
                deps.InventarisationDraftDbOperations.Value.BlockInventarisedVolumesAndRemoveDraftProduct(productId, volumesIntoCocktails, lastOperationDate);
                return Array.Empty<byte>();
            }, nameof(BlockInventarisedVolumesAndRemoveDraftProduct));
        }

        /// <summary>
        /// A null lock maps to a null DTO; the product and bottle overloads below copy fields one
        /// to one without that check.
        /// </summary>
        private static Contracts.InventarisationDraftLockDto ToDto(IInventarisationDraftLockEntityItem x) => x == null ? null : new Contracts.InventarisationDraftLockDto
        {
            Id = x.Id,
            TerminalId = x.TerminalId,
            UserName = x.UserName,
            LastRenewalTime = x.LastRenewalTime,
            LastActivityTime = x.LastActivityTime,
            DraftLastChangedByTerminalId = x.DraftLastChangedByTerminalId
        };

        private static InventarisationDraftProductDto ToDto(IInventarisationDraftProductEntityItem x) => new InventarisationDraftProductDto
        {
            ProductId = x.ProductId,
            ProductName = x.ProductName,
            BottleCount = x.BottleCount
        };

        private static InventarisationDraftBottleDto ToDto(IInventarisationDraftBottleEntityItem x) => new InventarisationDraftBottleDto
        {
            Id = x.Id,
            ProductId = x.ProductId,
            BottleNumber = x.BottleNumber,
            Volume = x.Volume
        };

        /// <summary>
        /// The isDisposed flag is set before the subscriptions are disposed, so anything reading it
        /// during teardown already sees the object as disposed.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            subscriptions.Dispose();
        }
    }
}
