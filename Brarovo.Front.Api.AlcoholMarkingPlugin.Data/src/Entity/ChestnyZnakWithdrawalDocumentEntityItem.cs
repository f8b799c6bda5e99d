/*
 * Maps one row of the ChestnyZnakWithdrawalDocument table, which describes a withdrawal of marked
 * goods. The row holds a reason, a product group enum, all mark codes in one text value, a state
 * and an error text. Both constructors assign a new Id, and the parameterized one can also link
 * the row to a tap document.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
    using Enums = Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

    [Serializable]
    [Table(Name = "ChestnyZnakWithdrawalDocument")]
    [KnownType(typeof(ChestnyZnakWithdrawalDocumentEntityItem))]
    public class ChestnyZnakWithdrawalDocumentEntityItem : IChestnyZnakWithdrawalDocumentEntityItem, IDbEntity
    {
        #region IChestnyZnakWithdrawalDocumentEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public DateTime CreationDateTime { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? RequestDateTime { get; set; }

        [Column(CanBeNull = false)]
        public WithdrawalReason WithdrawalReason { get; set; }

        [Column(CanBeNull = false)]
        public Enums.ProductGroup ProductGroup { get; set; }

        /// <summary>
        /// SkipOnUpdate keeps LinqToDB updates from writing this column, so the mark codes stored
        /// at insert stay as they are even if the property is changed later. NTEXT allows long
        /// text.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NTEXT", SkipOnUpdate = true)]
        public string CommodityMarks { get; set; }

        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? DocumentId { get; set; }

        [Column(CanBeNull = false)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        /// <summary>
        /// Not skipped on update, so an error text set after the row is inserted persists
        /// through an update.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NTEXT")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// This stays null unless the constructor's last argument is supplied.
        /// </summary>
        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? ConnectToTapDocumentId { get; set; }

        #endregion

        public ChestnyZnakWithdrawalDocumentEntityItem()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// markCodes is stored unchanged in CommodityMarks; this constructor does no splitting or
        /// checking.
        /// </summary>
        public ChestnyZnakWithdrawalDocumentEntityItem(DateTime creationDateTime,
            WithdrawalReason withdrawalReason,
            Enums.ProductGroup productGroup,
            string markCodes,
            Guid? connectToTapDocumentId = null)
        {
            Id = Guid.NewGuid();
            CreationDateTime = creationDateTime;
            WithdrawalReason = withdrawalReason;
            ProductGroup = productGroup;
            CommodityMarks = markCodes;
            // The withdrawal starts at BeforeSend, with DocumentId, RequestDateTime and
            // ErrorDescription still null.
            State = ChestnyZnakDocumentInfoState.BeforeSend;
            ConnectToTapDocumentId = connectToTapDocumentId;
        }
    }
}
