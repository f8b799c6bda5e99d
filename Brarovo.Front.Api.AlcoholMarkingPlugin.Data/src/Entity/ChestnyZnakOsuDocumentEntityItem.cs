/*
 * Maps one row of the ChestnyZnakOsuDocument table. The row records a document's creation time,
 * its product group as plain text, a document id and request time that start null, a state, and an
 * error text.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity
{
    using System;
    using System.Runtime.Serialization;
    using LinqToDB.Mapping;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

    [Serializable]
    [Table(Name = "ChestnyZnakOsuDocument")]
    [KnownType(typeof(ChestnyZnakOsuDocumentEntityItem))]
    public class ChestnyZnakOsuDocumentEntityItem : IChestnyZnakOsuDocumentEntityItem, IDbEntity
    {
        #region IChestnyZnakOsuDocumentEntityItem Members

        [Column(IsPrimaryKey = true, CanBeNull = false, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public DateTime CreationDateTime { get; set; }

        [Column(CanBeNull = true)]
        public DateTime? RequestDateTime { get; set; }

        [Column(CanBeNull = false)]
        public string ProductGroup { get; set; }

        [Column(CanBeNull = true, DbType = "NVARCHAR(36) COLLATE NOCASE")]
        public Guid? DocumentId { get; set; }

        [Column(CanBeNull = false)]
        public ChestnyZnakDocumentInfoState State { get; set; }

        [Column(CanBeNull = true)]
        public string ErrorDescription { get; set; }

        #endregion

        public ChestnyZnakOsuDocumentEntityItem()
        {
            // Unlike the document-info entity, even the parameterless constructor assigns a new
            // Guid, so a default-constructed row starts with a real key rather than Guid.Empty.
            Id = Guid.NewGuid();
        }

        public ChestnyZnakOsuDocumentEntityItem(DateTime creationDateTime,
            string productGroup,
            ChestnyZnakDocumentInfoState? chestnyZnakDocumentInfoState = null)
        {
            Id = Guid.NewGuid();
            CreationDateTime = creationDateTime;
            ProductGroup = productGroup;
            // When no state is given, the row starts as Sended rather than BeforeSend, unlike the
            // withdrawal and document-info entities. Passing any state value overrides this
            // default.
            State = chestnyZnakDocumentInfoState ?? ChestnyZnakDocumentInfoState.Sended;
        }
    }
}
