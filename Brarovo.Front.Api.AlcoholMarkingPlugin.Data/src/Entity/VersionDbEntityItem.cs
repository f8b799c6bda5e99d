/*
 * Maps the VersionDb table, which stores the number of a database migration together with the time
 * the entity was created.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

    [Serializable]
    [Table(Name = "VersionDb")]
    [KnownType(typeof(VersionDbEntityItem))]
    public sealed class VersionDbEntityItem : IVersionDbEntityItem, IDbEntity
    {
        /// <summary>
        /// Every row built by the numbered constructor uses this fixed key, so only one such row
        /// can exist in the table.
        /// </summary>
        public const string VersionDbRowId = "LastRunnedDbMigration";

        #region IVersionDbEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public string Key { get; set; }

        [Column(CanBeNull = false)]
        public int Number { get; set; }

        [Column(CanBeNull = false)]
        public DateTime DateTime { get; set; }

        #endregion

        public VersionDbEntityItem()
        {
        }

        public VersionDbEntityItem(int number)
        {
            Key = VersionDbRowId;
            Number = number;
            // DateTime.Now is local time, not UTC, and is taken when the object is built rather
            // than when it is saved.
            DateTime = DateTime.Now;
        }
    }
}
