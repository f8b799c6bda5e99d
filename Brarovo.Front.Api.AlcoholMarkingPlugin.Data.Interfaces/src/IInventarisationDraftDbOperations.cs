using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IInventarisationDraftDbOperations
    {
        /// <summary>
        /// Returns one lock entity rather than a list: all terminals share the same lock record.
        /// </summary>
        IInventarisationDraftLockEntityItem GetInventarisationDraftLock();

        /// <summary>
        /// Пытается захватить блокировку черновика инвентаризации для указанного терминала.
        /// </summary>
        InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLock(
            Guid terminalId,
            string userName);

        /// <summary>
        /// Принудительно перехватывает блокировку черновика инвентаризации для указанного терминала,
        /// если блокировку удерживает ожидаемый прежний терминал.
        /// </summary>
        InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLock(
            Guid terminalId,
            string userName,
            Guid expectedOwnerTerminalId);

        /// <summary>
        /// Продлевает блокировку черновика инвентаризации для указанного терминала.
        /// </summary>
        bool RenewInventarisationDraftLock(Guid terminalId, bool hasUserActivity);

        void ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId);

        IReadOnlyList<IInventarisationDraftProductEntityItem> GetInventarisationDraftProducts();

        IReadOnlyList<IInventarisationDraftBottleEntityItem> GetInventarisationDraftBottles();

        /// <summary>
        /// Полностью заменяет черновик инвентаризации состоянием, предоставленным вызывающей стороной. 
        /// </summary>
        bool ReplaceInventarisationDraft(
            Guid terminalId,
            IReadOnlyCollection<IInventarisationDraftProductEntityItem> products,
            IReadOnlyCollection<IInventarisationDraftBottleEntityItem> bottles);

        /// <summary>
        /// Draft changes take the calling terminal id and return bool, so the caller learns whether
        /// the change was applied.
        /// </summary>
        bool ClearInventarisationDraft(Guid terminalId);
        bool RemoveInventarisationDraftProduct(Guid terminalId, Guid productId);

        /// <summary>
        /// Unlike the other draft changes, this takes no terminal id. Each tuple pairs an item id
        /// with a quantity.
        /// </summary>
        void BlockInventarisedVolumesAndRemoveDraftProduct(
            Guid productId,
            IReadOnlyList<(string itemId, decimal quantity)> volumesIntoCocktails,
            DateTime? lastOperationDate);
    }
}
