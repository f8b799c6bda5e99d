using System;
using System.Runtime.Serialization;
using LinqToDB.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    /// <summary>
    /// Блокировка черновика работ по инвентаризации остатков по алкоголю — одна строка на всё (singleton).
    /// Фиксированный <see cref="SingletonId"/> — чтобы запись всегда попадала в одну и ту же строку.
    ///
    /// Хранит:
    ///   • <see cref="DraftLastChangedByTerminalId"/> — кто последним менял черновик;
    ///   • <see cref="TerminalId"/>, <see cref="UserName"/>, <see cref="LastRenewalTime"/> (heartbeat), <see cref="LastActivityTime"/> (idle).
    /// </summary>
    [Serializable]
    [KnownType(typeof(InventarisationDraftLockEntityItem))]
    [Table(Name = "InventarisationDraftLock")]
    public sealed class InventarisationDraftLockEntityItem : IInventarisationDraftLockEntityItem, IDbEntity
    {
        /// <summary>Фиксированный id singleton-строки блокировки.</summary>
        public static readonly Guid SingletonId = new Guid("6f1c9a52-1d4b-4a3e-9f7c-2b8e5d0a7c31");

        /// <summary>
        /// Id is always SingletonId for a lock created through the constructor, so every writer
        /// targets the same single row.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }
        /// <summary>
        /// Null here means no terminal currently holds the lock, while DraftLastChangedByTerminalId
        /// can still keep its value.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? TerminalId { get; set; }
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? DraftLastChangedByTerminalId { get; set; }
        [Column(CanBeNull = true)]
        public string UserName { get; set; }
        [Column(CanBeNull = true)]
        public DateTime? LastRenewalTime { get; set; }
        [Column(CanBeNull = true)]
        public DateTime? LastActivityTime { get; set; }

        public InventarisationDraftLockEntityItem() { }

        /// <summary>
        /// Acquiring sets both timestamps to the same moment, and the acquiring terminal is also
        /// recorded as the last to change the draft.
        /// </summary>
        public InventarisationDraftLockEntityItem(Guid terminalId, string userName, DateTime acquiredTime)
        {
            Id = SingletonId;
            TerminalId = terminalId;
            DraftLastChangedByTerminalId = terminalId;
            UserName = userName;
            LastRenewalTime = acquiredTime;
            LastActivityTime = acquiredTime;
        }
    }
}
