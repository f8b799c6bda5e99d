/*
 * Stored row of the inventarisation draft lock: the holding terminal and user, the last renewal
 * and activity times, and the terminal that last changed the draft.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    /// Строка блокировки черновика инвентаризации.
    /// </summary>
    public interface IInventarisationDraftLockEntityItem : IDbEntity
    {
        Guid Id { get; set; }

        Guid? TerminalId { get; set; }
        Guid? DraftLastChangedByTerminalId { get; set; }
        string UserName { get; set; }
        DateTime? LastRenewalTime { get; set; }
        DateTime? LastActivityTime { get; set; }
    }
}
