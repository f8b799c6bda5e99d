/*
 * Maps a row of the ChestnyZnakDocumentInfo table, one record per product and commodity mark, with
 * connect and expiration times, an optional request time and document id, a state and an optional
 * error text.
 */
using System;
using System.Data.Linq.Mapping;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto
{
	[Serializable]
	[Table(Name = "ChestnyZnakDocumentInfo")]
	internal sealed class ChestnyZnakDocumentInfoEntityItem : IChestnyZnakDocumentInfoEntityItem
	{
		[Column(IsPrimaryKey = true, CanBeNull = false)]
		public Guid Id { get; set; }
		[Column(CanBeNull = false)]
		public Guid ProductId { get; set; }
		[Column(CanBeNull = false)]
		public string CommodityMark { get; set; }
		[Column(CanBeNull = false)]
		public DateTime ConnectDateTime { get; set; }
		[Column(CanBeNull = false)]
		public DateTime ExpirationDateTime { get; set; }
		[Column(CanBeNull = true)]
		public DateTime? RequestDateTime { get; set; }
		[Column(CanBeNull = true)]
		public Guid? ChestnyZnakDocumentId { get; set; }
		/// <summary>
		/// Non-null state column; CleanDocumentsManager deletes only rows whose state is Success.
		/// </summary>
		[Column(CanBeNull = false)]
		public ChestnyZnakDocumentInfoState ChestnyZnakState { get; set; }
		[Column(CanBeNull = true)]
		public string ChestnyZnakErrorDescription { get; set; }

		public ChestnyZnakDocumentInfoEntityItem() { }

		/// <summary>
		/// Every new record gets a fresh key and starts in state New; request time, document id and
		/// error description stay null until assigned later.
		/// </summary>
		public ChestnyZnakDocumentInfoEntityItem(Guid productId, string commodityMark, DateTime connectDateTime, DateTime expirationDateTime)
		{
			Id = Guid.NewGuid();
			ProductId = productId;
			CommodityMark = commodityMark;
			ConnectDateTime = connectDateTime;
			ExpirationDateTime = expirationDateTime;
			ChestnyZnakState = ChestnyZnakDocumentInfoState.New;
		}
	}
}
