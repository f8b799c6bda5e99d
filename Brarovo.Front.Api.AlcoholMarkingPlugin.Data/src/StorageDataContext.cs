/*
 * Provides data access for the plugin's local SQLite database through a linq2db DataConnection,
 * with a table accessor and insert, update, delete and query methods per entity. The entities are
 * beer taps and kegs, opened strong-alcohol bottles keyed by excise stamp, amounts, marking
 * documents, sales records, return volumes and the migration version row. Nearly every public
 * method passes its work through ExecuteDatabaseOperation, which logs a failure and rethrows it as
 * DatabaseException with the localized DatabaseError text. Writes made of several statements open
 * a transaction and commit only at the end, so an exception leaves it uncommitted and the batch
 * rolls back. Many batch methods return early on null or empty input, before touching the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using LinqToDB;
using LinqToDB.Common;
using LinqToDB.Configuration;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using static Brarovo.Front.Api.AlcoholMarkingPlugin.Localization.UIResources;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data
{
	public sealed partial class StorageDataContext : DataConnection
	{
		/// <summary>
		/// Supplies the log used by the failure wrapper and by the draft-lock diagnostics; it is
		/// never null after construction.
		/// </summary>
		private readonly IStorageDataContextDependencies deps;

		/// <summary>
		/// The connection string goes straight to the linq2db SQLite provider; a null deps throws
		/// ArgumentNullException.
		/// </summary>
		public StorageDataContext(string connectionString, IStorageDataContextDependencies deps) : base(
			 new DataOptions().UseSQLite(connectionString))
		{
			this.deps = deps ?? throw new ArgumentNullException(nameof(deps));
		}

		#region MarkingItem.Beer.TapAndKeg

		private ITable<TapKegEntityItem> KegTaps => this.GetTable<TapKegEntityItem>();

		public void AddTap(string name)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 var tap = new TapKegEntityItem(name);

				 this.Insert(tap);
			 }
			);
		}
		public void RemoveTap(Guid tapId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 KegTaps.Where(item => item.Id == tapId).Delete();
			 }
			);
		}

		public void EditTapName(Guid tapId, string name)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 KegTaps.Where(item => item.Id == tapId).Set(item => item.Name, name).Update();
			 }
			);
		}

		/// <summary>
		/// Attaches a keg by writing its fields onto an existing tap row; an unknown tapId updates
		/// nothing and raises no error.
		/// </summary>
		public void AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal volume)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 KegTaps.Where(item => item.Id == tapId)
				 .Set(item => item.ProductId, productId)
				 .Set(item => item.CommodityMark, markCode)
				 .Set(item => item.DateTime, dateTime)
				 .Set(item => item.Expiration, expiration)
				 .Set(item => item.Volume, volume)
				 .Update();
			 }
			);
		}

		public void RemoveKegFromTap(Guid tapId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Nulls every keg field but keeps the tap row, so the tap remains and simply has
				 // no keg.
				 KegTaps.Where(item => item.Id == tapId)
				 .Set(item => item.ProductId, (Guid?)null)
				 .Set(item => item.CommodityMark, (string)null)
				 .Set(item => item.DateTime, (DateTime?)null)
				 .Set(item => item.Expiration, (int?)null)
				 .Set(item => item.Volume, (decimal?)null)
				 .Update();
			 }
			);
		}

		public List<ITapKegEntityItem> GetAllKegTaps()
		{
			return ExecuteDatabaseOperation(() => KegTaps.ToList<ITapKegEntityItem>());
		}

		/// <summary>
		/// Returns null for an unknown id; a duplicated id makes SingleOrDefault throw, which is
		/// reported as DatabaseException.
		/// </summary>
		public TapKegEntityItem GetTapById(Guid id)
		{
			return ExecuteDatabaseOperation(() => KegTaps.SingleOrDefault(t => t.Id == id));
		}

		#endregion MarkingItem.Beer.TapAndKeg

		#region MarkingItem.StrongAlcohol.Opening

		private ITable<OpenForBottlingEntityItem> OpenForBottlingEntities => this.GetTable<OpenForBottlingEntityItem>();

		public void AddStrongAlcohol(Guid productId,
			string productName,
			List<string> exciseStamps,
			string ean,
			DateTime openingDate,
			decimal volume)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Each stamp's opening time is offset by its index in seconds. For example, three
				 // stamps opened at 12:00:00 get 12:00:00, 12:00:01 and 12:00:02, which gives
				 // distinct times for the OpeningDate ordering used by the lookups below. All rows
				 // share the product, name, EAN and volume.
				 var openedForBottlings = exciseStamps.Select(
					 (stamp, index) => new OpenForBottlingEntityItem(productId, productName, stamp, ean, openingDate.AddSeconds(index), volume))
					 .ToList();

				 OpenForBottlingEntities.BulkCopy(openedForBottlings);
			 }
			);
		}

		public List<IOpenForBottlingEntityItem> GetAllOpenForBottlingTaps()
		{
			return ExecuteDatabaseOperation(() => OpenForBottlingEntities.ToList<IOpenForBottlingEntityItem>());
		}

		public void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds)
		{
			// Empty input returns here; otherwise the ids are applied as a single Contains filter
			// in one DELETE.
			if (bottleIds == null || !bottleIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 OpenForBottlingEntities.Where(item => bottleIds.Contains(item.Id)).Delete();
			 }
			);
		}

		#endregion MarkingItem.StrongAlcohol.Opening

		#region MarkingItem.StrongAlcohol.Blocking

		public void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoClosedOrder,
			DateTime? lastOperationDate)
		{
			if (volumesIntoClosedOrder == null || !volumesIntoClosedOrder.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 foreach (var volumeIntoClosedOrder in volumesIntoClosedOrder)
					 {
						 // The increment is computed in SQL from the stored value, with null
						 // counting as 0: adding 0.05 twice to an unset stamp gives 0.1. A stamp
						 // listed twice is added twice, and an unknown stamp updates nothing.
						 // LastOperationDate is overwritten, even with null.
						 OpenForBottlingEntities
					 .Where(x => x.ExciseStamp == volumeIntoClosedOrder.ExciseStamp)
					 .Set(x => x.VolumeInClosedOrder, x => (x.VolumeInClosedOrder ?? 0) + volumeIntoClosedOrder.Volume)
					 .Set(x => x.LastOperationDate, lastOperationDate)
					 .Update();
					 }

					 transaction.Commit();
				 }
			 }
			);
		}

		public void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoCocktails,
			DateTime? lastOperationDate)
		{
			if (volumesIntoCocktails == null || !volumesIntoCocktails.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 // One transaction surrounds all the increments, so a failure on any stamp
					 // undoes the earlier ones.
					 AddCocktailVolumes(volumesIntoCocktails, lastOperationDate);
					 transaction.Commit();
				 }
			 }
			);
		}

		/// <summary>
		/// Opens no transaction itself; both callers wrap it in one. The increment rules match the
		/// closed-order variant but apply to CocktailsVolume.
		/// </summary>
		private void AddCocktailVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoCocktails,
			DateTime? lastOperationDate)
		{
			foreach (var volumeIntoCocktail in volumesIntoCocktails)
			{
				OpenForBottlingEntities
					.Where(x => x.ExciseStamp == volumeIntoCocktail.ExciseStamp)
					.Set(x => x.CocktailsVolume, x => (x.CocktailsVolume ?? 0) + volumeIntoCocktail.Volume)
					.Set(x => x.LastOperationDate, lastOperationDate)
					.Update();
			}
		}

		public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
		{
			return ExecuteDatabaseOperation(delegate
			 {
				 // Without a product id the search is by stamp; with one, it covers all of that
				 // product's bottles, oldest opening first.
				 var items = OpenForBottlingEntities
					 .Where(x => productId == null ? x.ExciseStamp == exciseStamp : x.ProductId == productId)
					 .OrderBy(x => x.OpeningDate);

				 // With no stamp, the oldest bottle active in front wins when isCocktailsVolume is
				 // true, and the oldest active in UTM otherwise, including when the flag is null.
				 // With a stamp, the oldest row carrying it wins. The result is null when nothing
				 // matches.
				 var item = string.IsNullOrEmpty(exciseStamp)
					 ? items.FirstOrDefault(x => (isCocktailsVolume != null && isCocktailsVolume.Value)
						? x.IsActiveInFront
						: x.IsActiveInUtm)
					 : items.FirstOrDefault(x => x.ExciseStamp == exciseStamp);

				 return item?.OpeningDate;
			 }
			);
		}

		public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
		{
			return ExecuteDatabaseOperation(delegate
			 {
				 // With no stamp, the check pools every active bottle of the product whose Volume
				 // (null as 0) is not negative; with a stamp, only that stamp's rows of the
				 // product count.
				 var items = string.IsNullOrEmpty(exciseStamp)
					 ? OpenForBottlingEntities.Where(x =>
							x.ProductId == productId &&
							x.Volume.GetValueOrDefault() >= 0 &&
							(isCocktailsVolume ? x.IsActiveInFront : x.IsActiveInUtm)
					 ).OrderBy(x => x.OpeningDate).ToList()
					 : OpenForBottlingEntities.Where(x => x.ProductId == productId && x.ExciseStamp == exciseStamp).OrderBy(x => x.OpeningDate).ToList();

				 if (!items.Any())
				 {
					 return false;
				 }

				 // No matching bottle gives false, even for a zero request. Example: available
				 // volumes of 0.3 and 0.2 against a request of 0.5 leave 0, which is enough; a
				 // request of 0.6 leaves -0.1, which is not.
				 return items.Sum(x => x.GetAvailableVolume()) - volume >= 0;
			 }
			);
		}

		public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Sets an absolute volume on every row carrying the stamp, unlike the blocking
				 // methods, which add to stored values.
				 OpenForBottlingEntities.Where(x => x.ExciseStamp == exciseStamp)
				 .Set(x => x.Volume, volume)
				 .Update();
			 }
			);
		}

		public void ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Moves the stamp's rows to another product and name, and writes the new volume
				 // in the same UPDATE.
				 OpenForBottlingEntities.Where(item => item.ExciseStamp == exciseStamp)
					 .Set(x => x.ProductId, productId)
					 .Set(x => x.Name, name)
					.Set(x => x.Volume, volume)
					.Update();
			 }
			);
		}

		public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
		{
			if (exciseStamps == null || !exciseStamps.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 // Every row whose stamp is in the list gets the same flag in one UPDATE.
				 OpenForBottlingEntities.Where(item => exciseStamps.Contains(item.ExciseStamp))
					 .Set(x => x.IsActiveInUtm, isActiveInUtm)
					 .Update();
			 }
			);
		}

		public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
		{
			if (exciseStamps == null || !exciseStamps.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 OpenForBottlingEntities.Where(item => exciseStamps.Contains(item.ExciseStamp))
					 .Set(x => x.IsActiveInFront, isActiveInFront)
					 .Update();
			 }
			);
		}


		public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
		{
			ExecuteDatabaseOperation(delegate
			{
				OpenForBottlingEntities.Where(item => exciseStamps.Contains(item.ExciseStamp))
					.Set(x => x.IsSentToServer, isSentToServer)
					.Update();
			}
			);
		}

		#endregion MarkingItem.StrongAlcohol.Blocking

		#region MarkingItem.Amount

		private ITable<AmountEntityItem> Amounts => this.GetTable<AmountEntityItem>();

		public void AddAmount(decimal value)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 var amount = new AmountEntityItem(value);

				 this.Insert(amount);
			 }
			);
		}

		public void RemoveAmount(Guid amountId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 Amounts.Where(item => item.Id == amountId).Delete();
			 }
			);
		}

		public List<IAmountEntityItem> GetAllAmounts()
		{
			return ExecuteDatabaseOperation(() => Amounts.ToList<IAmountEntityItem>());
		}

		#endregion MarkingItem.Amount

		#region MarkingItem.ChestnyZnakDocumentInfo

		private ITable<ChestnyZnakDocumentInfoEntityItem> ChestnyZnakDocumentInfos => this.GetTable<ChestnyZnakDocumentInfoEntityItem>();

		public Guid CreateNewDocument(Guid productId,
			string commodityMark,
			DateTime connectDateTime,
			DateTime? expirationDateTime,
			decimal? volume)
		{
			// The returned Id is read from the entity after Insert. No base document is linked.
			return ExecuteDatabaseOperation(delegate
			 {
				 var entity = new ChestnyZnakDocumentInfoEntityItem(
					 productId, commodityMark, connectDateTime, expirationDateTime, null, volume);

				 this.Insert(entity);

				 return entity.Id;
			 });
		}

		public Guid RecreateDraughtBeerDocument(Guid productId,
		string commodityMark,
		DateTime connectDateTime,
		DateTime? expirationDateTime,
			Guid baseDocument,
			decimal? volume)
		{
			return ExecuteDatabaseOperation(delegate
			 {
				 // Same as CreateNewDocument, except that baseDocument is stored as the link.
				 var entity = new ChestnyZnakDocumentInfoEntityItem(
					 productId, commodityMark, connectDateTime, expirationDateTime, baseDocument, volume);

				 this.Insert(entity);

				 return entity.Id;
			 });
		}

		public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // The single mark is stored as a JSON array of one string, with the reason fixed
				 // to retail sale and the group to beer, and the withdrawal is linked to the
				 // draught beer document.
				 var entity = new ChestnyZnakWithdrawalDocumentEntityItem(creationDateTime,
					 Interfaces.Enums.WithdrawalReason.SaleInRetail,
					 Interfaces.Enums.ProductGroup.Beer,
					 JsonConverter.SerializeToString(new List<string>() { commodityMark }),
					 draughtBeerDocumentId);

				 this.Insert(entity);
			 }
			);
		}



		public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 ChestnyZnakDocumentInfos.Where(item => item.Id == documentId)
				 .Set(x => x.ChestnyZnakState, newState)
				 .Update();
			 }
			);
		}

		public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 ChestnyZnakDocumentInfos.Where(item => item.Id == documentId)
				 .Set(x => x.ChestnyZnakState, newState)
				 .Set(x => x.ChestnyZnakDocumentId, chestnyZnakDocumentId)
				 .Update();
			 }
			);
		}

		public void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 ChestnyZnakDocumentInfos.Where(item => item.Id == documentId)
				 .Set(x => x.ChestnyZnakState, newState)
				 .Set(x => x.ChestnyZnakErrorDescription, errorDescription)
				 .Update();
			 }
			);
		}

		public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
		{
			if (documentIds == null || !documentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 ChestnyZnakDocumentInfos.Where(doc => documentIds.Contains(doc.Id)).Delete();
			 }
			);
		}

		public void UpdateRequestDateTime(Guid documentId)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Stamps local time (DateTime.Now), unlike the UTC times used by the draft lock.
				 ChestnyZnakDocumentInfos.Where(item => item.Id == documentId)
				 .Set(x => x.RequestDateTime, DateTime.Now)
				 .Update();
			 }
			);
		}

		public void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
		{
			if (documentIds == null || !documentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakDocumentInfos.Where(item => documentIds.Contains(item.Id))
				.Set(x => x.EgaisSendState, egaisSendState)
				.Update();
			}
			);
		}

		public List<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
		{
			return ExecuteDatabaseOperation(() => ChestnyZnakDocumentInfos.ToList<IChestnyZnakDocumentInfoEntityItem>());
		}

		public List<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
		{
			// Loads the whole document table, then filters in memory by exact commodity-mark
			// match.
			return ExecuteDatabaseOperation(() => ChestnyZnakDocumentInfos.ToList<IChestnyZnakDocumentInfoEntityItem>().Where(d => commodityMarks.Any(m => m == d.CommodityMark)).ToList());
		}

		#endregion MarkingItem.ChestnyZnakDocumentInfo

		#region MarkingItem.KegAlcoholProduct

		private ITable<KegAlcoholProductEntityItem> KegAlcoholProducts => this.GetTable<KegAlcoholProductEntityItem>();

		public List<IKegAlcoholProductEntityItem> GetAllKegAlcoholProduct()
		{
			return ExecuteDatabaseOperation(() => KegAlcoholProducts.ToList<IKegAlcoholProductEntityItem>());
		}

		public void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 // Inserts run before deletes, so a product present in both lists ends up
					 // removed, because its delete also hits the row just inserted. The whole
					 // change commits or rolls back as one.
					 foreach (var productId in addedProducts)
					 {
						 this.Insert(new KegAlcoholProductEntityItem(productId));
					 }

					 foreach (var productId in deletedProducts)
					 {
						 KegAlcoholProducts.Where(item => item.ProductId == productId).Delete();
					 }

					 transaction.Commit();
				 }
			 }
			);
		}

		#endregion MarkingItem.KegAlcoholProduct

		#region MarkingItem.MenuItemProductInfo

		private ITable<MenuItemProductInfoEntityItem> MenuItemProductInfos => this.GetTable<MenuItemProductInfoEntityItem>();

		public IQueryable<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
		{
			// Returns the query unexecuted. It runs only when enumerated, outside the try of
			// ExecuteDatabaseOperation, so this context must still be open then, and errors raised
			// during enumeration are not turned into DatabaseException.
			return ExecuteDatabaseOperation(() => MenuItemProductInfos);
		}

		public void UpdateMenuItemProductInfos(
			IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 // This is a full replacement: the table is emptied, then each item is cast to
					 // the entity type and inserted. A failed cast or insert rolls back to the old
					 // contents.
					 MenuItemProductInfos.Delete();

					 foreach (var p in newProducts)
					 {
						 this.Insert((MenuItemProductInfoEntityItem)p);
					 }

					 transaction.Commit();
				 }
			 }
			);
		}

		public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid, bool)> productsUpdates)
		{
			if (productsUpdates == null || !productsUpdates.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 foreach (var update in productsUpdates)
					 {
						 // Rows already holding the requested IsUse are filtered out, so only real
						 // changes are written; Item1 is the row id and Item2 the new flag.
						 MenuItemProductInfos
						 .Where(info => info.Id == update.Item1 && info.IsUse != update.Item2)
						 .Set(info => info.IsUse, update.Item2)
						 .Update();
					 }

					 transaction.Commit();
				 }
			 }
			);
		}

		public void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Only rows whose RawProductId equals their own MenuItemId and equals productId
				 // are updated.
				 MenuItemProductInfos
				 .Where(item => item.RawProductId == item.MenuItemId && item.RawProductId == productId)
				 .Set(x => x.Expiration, expiration)
				 .Update();
			 }
			);
		}

		#endregion MarkingItem.MenuItemProductInfo

		#region MarkingItem.CommonMarkSale

		private ITable<CommonMarkSaleEntityItem> CommonMarkSales => this.GetTable<CommonMarkSaleEntityItem>();

		public List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
		{
			return ExecuteDatabaseOperation(() => CommonMarkSales.ToList<ICommonMarkSaleEntityItem>());
		}

		public void CreateCommonMarkSale(
			string gtin,
			Guid productId,
			decimal amount,
			DateTime saleDateTime,
			Guid orderId,
			string chequeNumber,
			string cafeSessionNumber,
			string productGroup)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 var newItem = new CommonMarkSaleEntityItem(
					 gtin, productId, amount, saleDateTime, orderId, chequeNumber, cafeSessionNumber, productGroup);

				 this.Insert(newItem);
			 }
			);
		}

		public void UpdateCommonMarkSaleDocumentId(List<(Guid, Guid)> salesAndDocumentIds)
		{
			if (salesAndDocumentIds == null || !salesAndDocumentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 foreach (var salesAndDocumentId in salesAndDocumentIds)
					 {
						 // Item1 is the sale id and Item2 the document id; all updates commit
						 // together.
						 CommonMarkSales.Where(item => item.Id == salesAndDocumentId.Item1)
							 .Set(x => x.DocumentId, salesAndDocumentId.Item2)
							 .Update();
					 }

					 transaction.Commit();
				 }
			 });
		}

		public void RemoveCommonMarkSales(IReadOnlyCollection<Guid> salesIds)
		{
			if (salesIds == null || !salesIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 CommonMarkSales.Where(item => salesIds.Contains(item.Id)).Delete();
			 }
			);
		}

		public void RemoveCommonMarkSale(
			string gtin,
			Guid productId,
			decimal amount,
			Guid orderId,
		   string chequeSession)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // All five values must match, the cheque's session being compared as its
				 // CafeSessionNumber value. Every matching row is deleted, so identical
				 // duplicates go together.
				 CommonMarkSales.Where(item => item.Gtin == gtin
				 && item.ProductId == productId
				 && item.Amount == amount
				 && item.OrderId == orderId
				 && item.CafeSessionNumber == chequeSession).Delete();
			 }
			);
		}

		#endregion MarkingItem.CommonMarkSale

		#region ChestnyZnakOsuDocument

		private ITable<ChestnyZnakOsuDocumentEntityItem> ChestnyZnakOsuDocuments => this.GetTable<ChestnyZnakOsuDocumentEntityItem>();

		public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
		{
			return ExecuteDatabaseOperation(() => ChestnyZnakOsuDocuments.ToList<IChestnyZnakOsuDocumentEntityItem>());
		}

		public Guid CreateNewOsuDocument(
			DateTime creationDateTime,
			string productGroup)
		{
			return ExecuteDatabaseOperation(delegate
			{
				var entity = new ChestnyZnakOsuDocumentEntityItem(
					creationDateTime, productGroup, null);

				// The document is inserted with null as its third constructor argument, and its Id
				// is returned.
				this.Insert(entity);

				return entity.Id;
			});
		}

		public void UpdateOsuDocumentStateAndChestnyZnakDocumentId(Guid documentId,
			ChestnyZnakDocumentInfoState newState,
			Guid chestnyZnakDocumentId)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakOsuDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Set(x => x.DocumentId, chestnyZnakDocumentId)
				.Update();
			}
			);
		}

		public void UpdateOsuDocumentStateAndErrorDescriptionDocument(Guid documentId,
			ChestnyZnakDocumentInfoState newState,
			string errorDescription)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakOsuDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Set(x => x.ErrorDescription, errorDescription)
				.Update();
			}
			);
		}

		public void UpdateStateOsuDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakOsuDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Update();
			}
			);
		}

		public void UpdateOsuDocumentRequestDateTime(Guid documentId)
		{
			ExecuteDatabaseOperation(delegate
			{
				// Stamps local time, as UpdateRequestDateTime does.
				ChestnyZnakOsuDocuments.Where(item => item.Id == documentId)
				.Set(x => x.RequestDateTime, DateTime.Now)
				.Update();
			}
			);
		}

		public void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds)
		{
			if (documentIds == null || !documentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakOsuDocuments.Where(item => documentIds.Contains(item.Id)).Delete();
			}
			);
		}

		#endregion ChestnyZnakOsuDocument

		#region ChestnyZnakWithdrawalDocument

		private ITable<ChestnyZnakWithdrawalDocumentEntityItem> ChestnyZnakWithdrawalDocuments => this.GetTable<ChestnyZnakWithdrawalDocumentEntityItem>();

		public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
		{
			return ExecuteDatabaseOperation(() => ChestnyZnakWithdrawalDocuments.ToList<IChestnyZnakWithdrawalDocumentEntityItem>());
		}

		public Guid CreateWithdrawalDocument(DateTime creationDateTime,
			WithdrawalReason withdrawalReason,
			ProductGroup productGroup,
			string markCodes)
		{
			return ExecuteDatabaseOperation(delegate
			{
				// markCodes is stored as given, and the linked document is null, unlike
				// CreateDraughtBeerWithdrawalDocument.
				var entity = new ChestnyZnakWithdrawalDocumentEntityItem(creationDateTime,
					withdrawalReason,
					productGroup,
					markCodes,
					null);

				this.Insert(entity);

				return entity.Id;
			});
		}

		public void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(Guid documentId,
			ChestnyZnakDocumentInfoState newState,
			Guid chestnyZnakDocumentId)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakWithdrawalDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Set(x => x.DocumentId, chestnyZnakDocumentId)
				.Update();
			}
			);
		}

		public void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(Guid documentId,
			ChestnyZnakDocumentInfoState newState,
			string errorDescription)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakWithdrawalDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Set(x => x.ErrorDescription, errorDescription)
				.Update();
			}
			);
		}

		public void UpdateStateWithdrawalDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakWithdrawalDocuments.Where(item => item.Id == documentId)
				.Set(x => x.State, newState)
				.Update();
			}
			);
		}

		public void UpdateWithdrawalDocumentRequestDateTime(Guid documentId)
		{
			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakWithdrawalDocuments.Where(item => item.Id == documentId)
				.Set(x => x.RequestDateTime, DateTime.Now)
				.Update();
			}
			);
		}

		public void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds)
		{
			if (documentIds == null || !documentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				ChestnyZnakWithdrawalDocuments.Where(item => documentIds.Contains(item.Id)).Delete();
			}
			);
		}

		#endregion ChestnyZnakWithdrawalDocument

		public void ClearTapsVolumesAndProducts()
		{
			ExecuteDatabaseOperation(delegate
			{
				using (var transaction = BeginTransaction())
				{
					// Empties keg products, amounts and taps in one transaction; the document and
					// sales tables are untouched.
					KegAlcoholProducts.Delete();
					Amounts.Delete();
					KegTaps.Delete();

					transaction.Commit();
				}
			}
			);
		}


		#region OrderSaleData

		private ITable<OrderSaleDataEntityItem> OrderSaleDataEntities => this.GetTable<OrderSaleDataEntityItem>();

		public List<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
		{
			return ExecuteDatabaseOperation(() => OrderSaleDataEntities.Where(x => x.OrderId == orderId).ToList<IOrderSaleDataEntityItem>());
		}

		public List<IOrderSaleDataEntityItem> GetAllOrderSaleData()
		{
			return ExecuteDatabaseOperation(() => OrderSaleDataEntities.ToList<IOrderSaleDataEntityItem>());
		}

		public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Every item must be an OrderSaleDataEntityItem; otherwise the cast throws during
				 // the copy, and the failure is reported as DatabaseException.
				 OrderSaleDataEntities.BulkCopy(orderSaleDataEntityItems.Cast<OrderSaleDataEntityItem>());
			 }
			);
		}

		public void UpdateOrderSaleData(IReadOnlyCollection<(Guid orderSaleDataId, int closedVolume, int cocktailsVolume)> orderSaleDataEntityItems)
		{
			if (orderSaleDataEntityItems == null || !orderSaleDataEntityItems.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 using (var transaction = BeginTransaction())
				 {
					 foreach (var (orderSaleDataId, closedVolume, cocktailsVolume) in orderSaleDataEntityItems)
					 {
						 // Writes absolute closed and cocktail volumes per row rather than
						 // increments; all rows commit together.
						 OrderSaleDataEntities
						 .Where(item => item.Id == orderSaleDataId)
						 .Set(x => x.ClosedVolume, closedVolume)
						 .Set(x => x.CocktailsVolume, cocktailsVolume)
						 .Update();
					 }

					 transaction.Commit();
				 }
			 }
			);
		}

		public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
		{
			if (orderSaleDataIds == null || !orderSaleDataIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			 {
				 OrderSaleDataEntities.Where(item => orderSaleDataIds.Contains(item.Id)).Delete();
			 }
			);
		}

		#endregion OrderSaleData

		#region MarkingItem.PackedBeerMarkSale

		private ITable<PackedBeerMarkSaleEntityItem> PackedBeerMarkSales => this.GetTable<PackedBeerMarkSaleEntityItem>();

		public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales()
		{
			return ExecuteDatabaseOperation(() => PackedBeerMarkSales.ToList<IPackedBeerMarkSaleEntityItem>());
		}

		public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais()
		{
			return ExecuteDatabaseOperation(() => PackedBeerMarkSales.Where(x => x.EgaisSendState.IsRequiredToSend()).ToList<IPackedBeerMarkSaleEntityItem>());
		}

		public void CreatePackedBeerMarkSales(
			Guid productId,
			DateTime saleDateTime,
			Guid orderId,
			string cafeSessionNumber,
			int amount)
		{
			ExecuteDatabaseOperation(delegate
			{
				using (var transaction = BeginTransaction())
				{
					// Inserts one row per unit sold: an amount of 3 inserts three identical sales,
					// and zero or a negative amount inserts nothing before the commit.
					while (amount > 0)
					{
						var newItem = new PackedBeerMarkSaleEntityItem(
							productId,
							saleDateTime,
							orderId,
							cafeSessionNumber);

						this.Insert(newItem);

						amount--;
					}

					transaction.Commit();
				}
			});
		}

		public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
		{
			if (entityIds == null || !entityIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				// Marks order sale data rows, not packed beer sales, as sent to the server.
				OrderSaleDataEntities
				.Where(x => entityIds.Contains(x.Id))
				.Set(x => x.IsSentToServer, true)
				.Update();
			});
		}

		public void RemovePackedBeerMarksByOrderId(Guid orderId)
		{
			ExecuteDatabaseOperation(delegate
			{
				using (var transaction = BeginTransaction())
				{
					// Deletes row by row and throws on the first sale whose EGAIS state is not
					// NoNeedToSend. The transaction is then never committed, so earlier deletions
					// roll back. Example: states [NoNeedToSend, any other] delete the first row,
					// throw on the second, and leave both rows in place.
					var packedBeerMarkSales = PackedBeerMarkSales.Where(s => s.OrderId == orderId).ToList();
					foreach (var packedBeerMarkSale in packedBeerMarkSales)
					{
						if (packedBeerMarkSale.EgaisSendState != Interfaces.Enums.EgaisSendState.NoNeedToSend)
						{
							throw new DbRemoveCommonMarkSaleException(
								$"Packed beer sale with (ProductId = [{packedBeerMarkSale.ProductId}], SaleDateTime = [{packedBeerMarkSale.SaleDateTime}], OrderId = [{orderId}], CafeSessionNumber = [{packedBeerMarkSale.CafeSessionNumber}]) already send to egais.");
						}

						this.Delete(packedBeerMarkSale);
					}

					transaction.Commit();
				}
			});
		}

		public void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
		{
			if (documentIds == null || !documentIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				PackedBeerMarkSales.Where(item => documentIds.Contains(item.Id))
				.Set(x => x.EgaisSendState, egaisSendState)
				.Update();
			}
			);
		}

		#endregion MarkingItem.PackedBeerMarkSale


		#region MarkingItem.LocalReturnVolume

		private ITable<LocalReturnVolumeEntityItem> LocalReturnVolumeEntities => this.GetTable<LocalReturnVolumeEntityItem>();

		public List<ILocalReturnVolumeEntityItem> GetLocalReturnVolume()
		{
			return ExecuteDatabaseOperation(() => LocalReturnVolumeEntities.ToList<ILocalReturnVolumeEntityItem>());
		}

		public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
		{
			ExecuteDatabaseOperation(delegate
			{
				LocalReturnVolumeEntities.BulkCopy(entityItems.Cast<LocalReturnVolumeEntityItem>());
			}
			);
		}

		public void UpdateLocalReturnVolumes(params (Guid productId, int volume)[] productVolumes)
		{
			// params allows a call with no arguments, which returns here.
			if (productVolumes == null || !productVolumes.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				using (var transaction = BeginTransaction())
				{
					foreach (var productVolume in productVolumes)
					{
						// Sets an absolute cocktail volume on every row of each listed product;
						// the listed products commit together.
						LocalReturnVolumeEntities.Where(item => item.ProductId == productVolume.productId)
							.Set(x => x.CocktailsVolume, productVolume.volume)
							.Update();
					}

					transaction.Commit();
				}
			}
			);
		}

		public void DeleteLocalReturnVolumes(params Guid[] productIds)
		{
			if (productIds == null || !productIds.Any())
			{
				return;
			}

			ExecuteDatabaseOperation(delegate
			{
				LocalReturnVolumeEntities.Where(item => productIds.Contains(item.ProductId)).Delete();
			}
			);
		}

		#endregion MarkingItem.LocalReturnVolume

		#region MarkingItem.VersionDb

		private ITable<VersionDbEntityItem> VersionDb => this.GetTable<VersionDbEntityItem>();

		public void AddVersionDb(int migrationMaxNumber)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Inserts only when the key row is missing. An existing row keeps its number and
				 // is only logged, so migrationMaxNumber is ignored in that case.
				 var versionDbEntityItem = VersionDb.SingleOrDefault(x => x.Key == "LastRunnedDbMigration");
				 if (versionDbEntityItem != null)
				 {
					 deps.Log.Value.Info($"Current migration number in db: {versionDbEntityItem.Number}");
					 return;
				 }

				 var newItem = new VersionDbEntityItem(migrationMaxNumber);

				 this.Insert(newItem);
			 }
			);
		}

		public void UpdateVersionDb(int migrationNumber)
		{
			ExecuteDatabaseOperation(delegate
			 {
				 // Updates the number and a local timestamp; when the row is missing, nothing is
				 // written.
				 VersionDb.Where(item => item.Key == "LastRunnedDbMigration")
				 .Set(x => x.Number, migrationNumber)
				 .Set(x => x.DateTime, DateTime.Now)
				 .Update();
			 }
			);
		}

		public int GetVersionDb()
		{
			return ExecuteDatabaseOperation(() =>
			{
				var dbVersion = VersionDb.SingleOrDefault(x => x.Key == "LastRunnedDbMigration");
				if (dbVersion != null)
				{
					return dbVersion.Number;
				}

				// 0 when the version row does not exist.
				return default;
			});
		}

		public bool ContainsVersionDb()
		{
			return ExecuteDatabaseOperation(() =>
			{
				var any = VersionDb.Any(item => item.Key == "LastRunnedDbMigration");

				return any;
			});
		}


		#endregion MarkingItem.VersionDb

		public int ExecuteSql(string sql)
		{
			// Runs raw SQL outside ExecuteDatabaseOperation, so failures propagate unwrapped; the
			// result is linq2db's affected-row count.
			return this.Execute(sql);
		}

		/// <summary>
		/// Every exception, DbRemoveCommonMarkSaleException included, is logged with all nested
		/// messages and replaced by a DatabaseException that receives only the localized
		/// DatabaseError text.
		/// </summary>
		private T ExecuteDatabaseOperation<T>(Func<T> func)
		{
			try
			{
				return func.Invoke();
			}
			catch (Exception ex)
			{
				deps.Log.Value.ErrorFormat("Database operation failed: {0}", ex.ExceptionMessages());

				throw new DatabaseException(DatabaseError);
			}
		}

		private void ExecuteDatabaseOperation(Action action)
		{
			try
			{
				action.Invoke();
			}
			catch (DbRemoveCommonMarkSaleException)
			{
				throw;
			}
			catch (Exception ex)
			{
				deps.Log.Value.ErrorFormat("Database operation failed: {0}", ex.ExceptionMessages());

				throw new DatabaseException(DatabaseError);
			}
		}
	}
}
