/*
 * Maps one row of the ChestnyZnakDocumentInfo table through LinqToDB. The row links a product to a
 * commodity mark and keeps two separate send states, one for the Chestny Znak document and one for
 * EGAIS, so the two can hold different values. Guid columns are stored as 36-character text with
 * COLLATE NOCASE, so the letter case of the hex digits does not affect matching. The parameterless
 * constructor leaves every property at its default. The other constructor builds a fresh row ready
 * for insert.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

    [Serializable]
    [Table(Name = "ChestnyZnakDocumentInfo")]
    [KnownType(typeof(ChestnyZnakDocumentInfoEntityItem))]
    public sealed class ChestnyZnakDocumentInfoEntityItem : IChestnyZnakDocumentInfoEntityItem, IDbEntity
    {
        #region IChestnyZnakDocumentInfoEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid ProductId { get; set; }

        [Column(CanBeNull = false)]
        public string CommodityMark { get; set; }

        [Column(CanBeNull = false)]
        public DateTime ConnectDateTime { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? ExpirationDateTime { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? RequestDateTime { get; set; }

        /// <summary>
        /// The constructor never sets this property, nor RequestDateTime or
        /// ChestnyZnakErrorDescription, so all three stay null until they are assigned later.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? ChestnyZnakDocumentId { get; set; }

        [Column(CanBeNull = false)]
        public ChestnyZnakDocumentInfoState ChestnyZnakState { get; set; }

        [Column(CanBeNull = true)]
        public string ChestnyZnakErrorDescription { get; set; }

        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? BaseDocumentId { get; set; }

        [Column(CanBeNull = false)]
        public EgaisSendState EgaisSendState { get; set; }

        [Column(CanBeNull = true)]
        public decimal? Volume { get; set; }

        #endregion

        /// <summary>
        /// This constructor leaves Id as Guid.Empty; only the other constructor generates an id.
        /// </summary>
        public ChestnyZnakDocumentInfoEntityItem() { }

        public ChestnyZnakDocumentInfoEntityItem(Guid productId,
            string commodityMark,
            DateTime connectDateTime,
            DateTime? expirationDateTime,
            Guid? baseDocumentId = null,
            decimal? volume = null)
        {
            Id = Guid.NewGuid();
            ProductId = productId;
            CommodityMark = commodityMark;
            ConnectDateTime = connectDateTime;
            ExpirationDateTime = expirationDateTime;
            // A new row starts at BeforeSend in both the Chestny Znak state and the EGAIS state.
            ChestnyZnakState = ChestnyZnakDocumentInfoState.BeforeSend;
            BaseDocumentId = baseDocumentId;
            EgaisSendState = EgaisSendState.BeforeSend;
            Volume = volume;
        }
    }
}
