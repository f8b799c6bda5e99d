/*
 * Declares the three serializable shapes of an inventarisation draft: a product row with its
 * bottle count, a bottle row with its number and volume, and the lock recording which terminal and
 * user hold the draft. Each shape implements its matching entity item interface. Member Order
 * starts at 0 here rather than at 1.
 */
using System;
using System.Runtime.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts
{
    [DataContract]
    public sealed class InventarisationDraftProductDto : IInventarisationDraftProductEntityItem
    {
        [DataMember(Order = 0)]
        public Guid ProductId { get; set; }
        [DataMember(Order = 1)]
        public string ProductName { get; set; }
        [DataMember(Order = 2)]
        public int BottleCount { get; set; }
    }

    [DataContract]
    public sealed class InventarisationDraftBottleDto : IInventarisationDraftBottleEntityItem
    {
        [DataMember(Order = 0)]
        public Guid Id { get; set; }
        [DataMember(Order = 1)]
        public Guid ProductId { get; set; }
        [DataMember(Order = 2)]
        public int BottleNumber { get; set; }
        [DataMember(Order = 3)]
        public decimal Volume { get; set; }
    }

    /// <summary>
    /// DraftLastChangedByTerminalId is nullable, so a lock can exist with no terminal recorded as
    /// the last to change the draft.
    /// </summary>
    [DataContract]
    public sealed class InventarisationDraftLockDto : IInventarisationDraftLockEntityItem
    {
        [DataMember(Order = 0)]
        public Guid Id { get; set; }
        [DataMember(Order = 1)]
        public Guid TerminalId { get; set; }
        [DataMember(Order = 2)]
        public string UserName { get; set; }
        [DataMember(Order = 3)]
        public DateTime LastRenewalTime { get; set; }
        [DataMember(Order = 4)]
        public DateTime LastActivityTime { get; set; }
        [DataMember(Order = 5)]
        public Guid? DraftLastChangedByTerminalId { get; set; }
    }
}
