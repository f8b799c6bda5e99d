/*
 * Stores and reads the plugin's local SQLite data through LinqToDB: keg taps and their loaded
 * kegs, opened strong-alcohol bottles with their blocked volumes, amounts, ChestnyZnak marking
 * documents, sales records, return volumes and the last applied migration number. Every public
 * method puts its query inside one of the two ExecuteDatabaseOperation wrappers at the end of the
 * class. These wrappers log any failure and rethrow it as DatabaseException with a localized
 * message. Methods that change several rows open a transaction inside the wrapper and commit it as
 * their last step. If anything throws before that, disposing the transaction rolls all of it back.
 * Table accessors are private properties that call GetTable on this same connection, so every
 * method of one instance shares that connection and its current transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqToDB;
using LinqToDB.Common;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data
{
    /// <summary>
    /// Работа с базой данных в реальном времени.
    /// </summary>
    public sealed class StorageDataContext : DataConnection
    {
        /// <summary>
        /// The logger is resolved from the container only the first time a failure is logged, so
        /// creating a context does not depend on the logger being registered.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        /// <summary>
        /// .ctor.
        /// </summary>
        public StorageDataContext(string connectionString) : base(new DataOptions().UseSQLite(connectionString))
        {
        }

        #region KegTaps

        /// <summary>
        /// Добавить кран.
        /// </summary>
        public void AddTap(string name)
        {
            // The insert runs inside the wrapper, so a failed insert, for example a constraint
            // violation, reaches the caller as DatabaseException rather than as a provider
            // exception.
            ExecuteDatabaseOperation(() =>
            {
                var item = new TapKegEntityItem(name);
                KegTaps.DataContext.Insert(item);
            });
        }

        /// <summary>
        /// Удалить кран.
        /// </summary>
        public void RemoveTap(Guid tapId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Deletes by primary key. An unknown id matches no rows and returns without error.
                KegTaps
                    .Where(item => item.Id == tapId)
                    .Delete();
            });
        }

        /// <summary>
        /// Редактировать название крана.
        /// </summary>
        public void EditTapName(Guid tapId, string name)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Runs a single UPDATE on the matching tap. If the id is unknown, nothing changes
                // and no error is raised.
                KegTaps
                    .Where(item => item.Id == tapId)
                    .Set(item => item.Name, name)
                    .Update();
            });
        }

        /// <summary>
        /// Добавление новой кеги на кран.
        /// </summary>
        public void AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal volume)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Writes all five keg columns of an existing tap row in one UPDATE, so a keg
                // already on the tap is replaced, not added to. A tap id that does not exist
                // updates nothing.
                KegTaps
                    .Where(item => item.Id == tapId)
                    .Set(item => item.ProductId, productId)
                    .Set(item => item.CommodityMark, markCode)
                    .Set(item => item.DateTime, dateTime)
                    .Set(item => item.Expiration, expiration)
                    .Set(item => item.Volume, volume)
                    .Update();
            });
        }

        /// <summary>
        /// Удаление кеги на кране.
        /// </summary>
        public void RemoveKegFromTap(Guid tapId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Clears the keg by setting the same five columns to null while keeping the tap
                // row. The typed defaults make each Set receive a null of the column's nullable
                // type.
                KegTaps
                    .Where(item => item.Id == tapId)
                    .Set(item => item.ProductId, default(Guid?))
                    .Set(item => item.CommodityMark, default(string))
                    .Set(item => item.DateTime, default(DateTime?))
                    .Set(item => item.Expiration, default(int?))
                    .Set(item => item.Volume, default(decimal?))
                    .Update();
            });
        }

        /// <summary>
        /// Получить все краны загрузки кег.
        /// </summary>
        public List<ITapKegEntityItem> GetAllKegTaps() => 
            ExecuteDatabaseOperation(() => KegTaps.ToList<ITapKegEntityItem>());

        /// <summary>
        /// Получить кран кегы по Id.
        /// </summary>
        public TapKegEntityItem GetTapById(Guid id) => 
            ExecuteDatabaseOperation(() => KegTaps.SingleOrDefault(t => t.Id == id));

        #endregion

        #region OpenForBottling
        /// <summary>
        /// Добавить крепкий алкоголь в открытое для розлива.
        /// </summary>
        public void AddStrongAlcohol(Guid productId, String productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Builds one row per excise stamp and adds the stamp's index in seconds to the
                // opening date. For three stamps opened at 12:00:00 the rows get 12:00:00,
                // 12:00:01 and 12:00:02. This gives each bottle a distinct OpeningDate, so the
                // OrderBy(OpeningDate) queries below return the bottles in a fixed order.
                var entities = exciseStamps
                    .Select((stamp, index) => new OpenForBottlingEntityItem(productId, productName, stamp, ean, openingDate.AddSeconds(index), volume)).ToList();
                // Writes all rows in one bulk copy. An empty stamp list produces an empty list and
                // inserts nothing.
                OpenForBottlingEntities.DataContext.BulkCopy(entities);
            });
        }

        /// <summary>
        /// Получить все открываемые для розлива таблицы.
        /// </summary>
        public List<IOpenForBottlingEntityItem> GetAllOpenForBottlingTaps() => 
            ExecuteDatabaseOperation(() => OpenForBottlingEntities.ToList<IOpenForBottlingEntityItem>());


        /// <summary>
        /// Удалить открытые продукты для розлива.
        /// </summary>
        public void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds)
        {
            // A null or empty id set returns before touching the database, so no DELETE with an
            // empty IN list is ever sent.
            if (bottleIds == null || !bottleIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                // The Contains call becomes an SQL IN over the given ids, so all matching bottles
                // are removed in one statement.
                OpenForBottlingEntities
                    .Where(item => bottleIds.Contains(item.Id))
                    .Delete();
            });
        }

        /// <summary>
        /// Adds each blocked volume to the closed-order volume of every bottle row with that excise
        /// stamp, and stamps the same lastOperationDate on all of them. A null or empty list
        /// returns without opening a transaction.
        /// </summary>
        public void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string bottleBarcode, decimal blockVolume)> volumesIntoClosedOrder, DateTime? lastOperationDate)
        {
            if (volumesIntoClosedOrder == null || !volumesIntoClosedOrder.Any())
            {
                return;
            }
            ExecuteDatabaseOperation(() =>
            {
                // The per-barcode updates run in one transaction, so either all blocked volumes
                // are recorded or, if any update throws, none are.
                using (var transaction = BeginTransaction())
                {
                    foreach (var volumeIntoClosedOrder in volumesIntoClosedOrder)
                    {                        
                        // The addition runs in SQL and treats a null column as zero. For example,
                        // null plus 0.05 stores 0.05, and a second pass with 0.1 stores 0.15. If a
                        // barcode appears twice in the list, both amounts are added.
                        OpenForBottlingEntities
                            .Where(x => x.ExciseStamp == volumeIntoClosedOrder.bottleBarcode)
                            .Set(x => x.VolumeInClosedOrder, x => (x.VolumeInClosedOrder ?? 0) + volumeIntoClosedOrder.blockVolume)
                            .Set(x => x.LastOperationDate, lastOperationDate)
                            .Update();
                    }

                    // Committing is the last step. An exception before this line leaves the
                    // transaction uncommitted, and disposing it rolls back the earlier updates.
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Works like the closed-order variant, but adds the blocked volume to CocktailsVolume, in
        /// one transaction, with null counted as zero.
        /// </summary>
        public void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string bottleBarcode, decimal blockVolume)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            if (volumesIntoCocktails == null || !volumesIntoCocktails.Any())
            {
                return;
            }
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    foreach (var volumeIntoCocktail in volumesIntoCocktails)
                    {                        
                        // Example: CocktailsVolume 0.2 and a blockVolume of 0.04 store 0.24. Rows
                        // with no matching stamp are left untouched.
                        OpenForBottlingEntities
                            .Where(x => x.ExciseStamp == volumeIntoCocktail.bottleBarcode)
                            .Set(x => x.CocktailsVolume, x => (x.CocktailsVolume ?? 0) + volumeIntoCocktail.blockVolume)
                            .Set(x => x.LastOperationDate, lastOperationDate)
                            .Update();
                    }

                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Получить дату вскрытия из таблицы OpenForBottling по exciseStamp
        /// </summary>
        public DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // The filter uses the excise stamp only when productId is null; otherwise it takes
                // all bottles of the product. Rows are ordered by OpeningDate, so the first match
                // below is the earliest opened.
                var bottles = OpenForBottlingEntities
                    .Where(x => productId == null ? x.ExciseStamp == exciseStamp : x.ProductId == productId)
                    .OrderBy(x => x.OpeningDate);
                // With no stamp, the method takes the earliest bottle that is active in front when
                // isCocktailsVolume is true, and the earliest active in UTM when it is false or
                // null. With a stamp, it takes the earliest bottle that carries that stamp. If
                // nothing matches, null is returned.
                var bottle = string.IsNullOrEmpty(exciseStamp)
                    ? bottles.FirstOrDefault(x => isCocktailsVolume != null && isCocktailsVolume.Value ? x.IsActiveInFront : x.IsActiveInUtm)
                    : bottles.FirstOrDefault(x => x.ExciseStamp == exciseStamp);
                return bottle?.OpeningDate;
            });
        }

        /// <summary>
        /// Хватает объема для списания по марке(а так же нет ли расхождений с UTM).
        /// </summary>
        public bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Without a stamp, the method considers the product's bottles whose Volume (null
                // counted as 0) is not negative and that are active in front for cocktails or in
                // UTM otherwise. With a stamp, it takes only that stamp's rows for the product,
                // with no activity or volume filter.
                var ost = string.IsNullOrEmpty(exciseStamp) ? OpenForBottlingEntities
                    .Where(x => x.ProductId == productId && x.Volume.GetValueOrDefault() >= 0 && (isCocktailsVolume? x.IsActiveInFront : x.IsActiveInUtm))
                    .OrderBy(x => x.OpeningDate).ToList() : OpenForBottlingEntities
                    .Where(x => x.ProductId == productId && x.ExciseStamp == exciseStamp)
                    .OrderBy(x => x.OpeningDate).ToList();

                // No matching bottle means there is nothing to write off from, so the answer is
                // false even for a requested volume of zero.
                if (!ost.Any())
                {
                    return false;
                }
                // Sums each bottle's available volume and compares it with the request. For
                // example, 0.3 plus 0.2 against a request of 0.5 leaves 0 and returns true, while
                // a request of 0.6 returns false.
                return ost.Sum(x => x.GetAvailableVolume()) - volume >= 0;
            });
        }

        /// <summary>
        /// Уменьшить объем.
        /// </summary>
        public void ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Stores volume as the new absolute value for every row with this stamp. Any
                // reduction must already be worked out by the caller.
                OpenForBottlingEntities
                    .Where(x => x.ExciseStamp == exciseStamp)
                    .Set(x => x.Volume, volume)
                    .Update();
            });
        }

        /// <summary>
        /// Уменьшить объем.
        /// </summary>
        public void ChangeExciseStampVolumeAndProduct(Guid productId, String name, string exciseStamp, decimal volume)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Moves every row with this stamp to another product and name, and sets its
                // absolute volume in the same UPDATE.
                OpenForBottlingEntities
                    .Where(item => item.ExciseStamp == exciseStamp)
                    .Set(x => x.ProductId, productId)
                    .Set(x => x.Name, name)
                    .Set(x => x.Volume, volume)
                    .Update();
            });
        }

        /// <summary>
        /// Обновление признака доступности марки на UTM.
        /// </summary>
        public void UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            // A null or empty stamp set returns early; otherwise one IN-based UPDATE sets the UTM
            // flag on all matching bottles.
            if (exciseStamps == null || !exciseStamps.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                OpenForBottlingEntities
                    .Where(item=>exciseStamps.Contains(item.ExciseStamp))
                    .Set(x=>x.IsActiveInUtm, isActiveInUtm)
                    .Update();
            });
        }

        /// <summary>
        /// Обновление признака доступности марки на RMS.
        /// </summary>
        public void UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            if (exciseStamps == null || !exciseStamps.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                // Sets the front flag for all bottles whose stamp is in the set. The flag chosen
                // here is the one the cocktail-volume branches of GetExciseStampOpenedDate and
                // IsEnoughVolume filter on.
                OpenForBottlingEntities
                    .Where(item=>exciseStamps.Contains(item.ExciseStamp))
                    .Set(x=>x.IsActiveInFront, isActiveInFront)
                    .Update();
            });
        }

        /// <summary>
        /// Обновление признака IsSentToServer для закупок.
        /// </summary>
        public void UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Unlike the two availability updates above, this one has no early return, so an
                // empty set still sends an UPDATE that matches no rows.
                OpenForBottlingEntities
                    .Where(item=>exciseStamps.Contains(item.ExciseStamp))
                    .Set(x=>x.IsSentToServer, isSentToServer)
                    .Update();
            });
        }
        
        #endregion

        #region Amounts

        /// <summary>
        /// Добавить сумму.
        /// </summary>
        public void AddAmount(decimal value)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Inserts a new amount row built from the value. Removing it later needs the Id
                // that the entity carries.
                var item = new AmountEntityItem(value);
                Amounts.DataContext.Insert(item);
            });
        }

        /// <summary>
        /// Удалить сумму.
        /// </summary>
        public void RemoveAmount(Guid amountId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Deletes by id. An unknown id removes nothing.
                Amounts
                    .Where(item => item.Id == amountId)
                    .Delete();
            });
        }
        
        /// <summary>
        /// Получить все суммы.
        /// </summary>
        public List<IAmountEntityItem> GetAllAmounts() => 
            ExecuteDatabaseOperation(() => Amounts.ToList<IAmountEntityItem>());
        #endregion

        #region ChestnyZnakDocumentInfo

        /// <summary>
        /// Creates a document with no base document; the recreate variant below fills that link
        /// instead.
        /// </summary>
        public Guid CreateNewDocument(Guid productId, String commodityMark, DateTime connectDateTime, DateTime? expirationDateTime, decimal? volume)
        {
            return ExecuteDatabaseOperation(() =>
            {
                var item = new ChestnyZnakDocumentInfoEntityItem(productId, commodityMark, connectDateTime, expirationDateTime, default(Guid?), volume);
                ChestnyZnakDocumentInfos.DataContext.Insert(item);
                // Returns the Id read from the entity object after the insert, so the caller can
                // later update this document's state by id.
                return item.Id;
            });
        }

        /// <summary>
        /// Works like CreateNewDocument, but stores baseDocument as the link to the document being
        /// recreated. The new row gets its own Id, which is returned.
        /// </summary>
        public Guid RecreateDraughtBeerDocument(Guid productId, String commodityMark, DateTime connectDateTime, DateTime? expirationDateTime, Guid baseDocument,
            decimal? volume) =>
            ExecuteDatabaseOperation(
                () =>
                {
                    var item = new ChestnyZnakDocumentInfoEntityItem(productId, commodityMark, connectDateTime, expirationDateTime, baseDocument, volume);
                    ChestnyZnakDocumentInfos.DataContext.Insert(item);
                    return item.Id;
                });

        /// <summary>
        /// Records a partial withdrawal for a single draught-beer mark, tied to the given
        /// draught-beer document.
        /// </summary>
        public void CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Reason and product group are fixed here. The one mark is wrapped in a list and
                // serialized to the string form that the entity stores.
                var item = new ChestnyZnakWithdrawalDocumentEntityItem(creationDateTime, WithdrawalReason.PartialWithdrawal, ProductGroup.Beer,
                    new List<string> {commodityMark}.SerializeToString(), draughtBeerDocumentId);
                ChestnyZnakWithdrawalDocuments.DataContext.Insert(item);
            });
        }

        /// <summary>
        /// Обновить состояние документа.
        /// </summary>
        public void UpdateStateDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Changes only the state column. Rows with an unknown id are not matched, so
                // nothing changes.
                ChestnyZnakDocumentInfos
                    .Where(item => item.Id == documentId)
                    .Set(x => x.ChestnyZnakState, newState)
                    .Update();
            });
        }

        /// <summary>
        /// Stores the new state together with the document id issued by ChestnyZnak, in one UPDATE
        /// so the two cannot disagree.
        /// </summary>
        public void UpdateStateDocumentAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakDocumentInfos
                    .Where(item => item.Id == documentId)
                    .Set(x => x.ChestnyZnakState, newState)
                    .Set(x => x.ChestnyZnakDocumentId, chestnyZnakDocumentId)
                    .Update();
            });
        }

        /// <summary>
        /// Stores the state and its error text together in one UPDATE.
        /// </summary>
        public void UpdateStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakDocumentInfos
                    .Where(item => item.Id == documentId)
                    .Set(x => x.ChestnyZnakState, newState)
                    .Set(x => x.ChestnyZnakErrorDescription, errorDescription)
                    .Update();
            });
        }

        /// <summary>
        /// Bulk delete by id set. A null or empty set returns before any query runs.
        /// </summary>
        public void RemoveDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            if (documentIds == null || !documentIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakDocumentInfos
                    .Where(doc => documentIds.Contains(doc.Id))
                    .Delete();
            });
        }

        public void UpdateRequestDateTime(Guid documentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // DateTime.Now is taken on the client in local time when the query is built, not
                // from the database clock.
                ChestnyZnakDocumentInfos
                    .Where(item => item.Id == documentId)
                    .Set(x => x.RequestDateTime, DateTime.Now)
                    .Update();
            });
        }

        /// <summary>
        /// Sets the EGAIS send state on all listed documents in one UPDATE. A null or empty list
        /// does nothing.
        /// </summary>
        public void UpdateKegDocumentEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            if (documentIds == null || !documentIds.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakDocumentInfos
                    .Where(item => documentIds.Contains(item.Id))
                    .Set(x => x.EgaisSendState, egaisSendState)
                    .Update();
            });
        }

        /// <summary>
        /// Returns a materialized list, so the rows stay usable after the wrapper returns.
        /// </summary>
        public List<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments() =>
            ExecuteDatabaseOperation(() => ChestnyZnakDocumentInfos.ToList<IChestnyZnakDocumentInfoEntityItem>());

        public List<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            // Loads every document into memory and then keeps those whose CommodityMark equals one
            // of the given marks. An empty marks collection yields an empty list.
            return ExecuteDatabaseOperation(() => ChestnyZnakDocumentInfos.ToList<IChestnyZnakDocumentInfoEntityItem>().Where(d => commodityMarks.Any(m => m == d.CommodityMark)).ToList());
        }
        #endregion

        #region KegAlcoholProducts

        public List<IKegAlcoholProductEntityItem> GetAllKegAlcoholProduct() => 
            ExecuteDatabaseOperation(() => KegAlcoholProducts.ToList<IKegAlcoholProductEntityItem>());

        /// <summary>
        /// Applies additions and then deletions in one transaction.
        /// </summary>
        public void UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    // Each added product id becomes a new row. Passing the same id twice inserts
                    // two rows.
                    foreach (var productId in addedProducts)
                    {
                        var item = new KegAlcoholProductEntityItem(productId);
                        KegAlcoholProducts.DataContext.Insert(item);                        
                    }
                    
                    // Deletions run after insertions and remove every row with that ProductId. An
                    // id present in both collections therefore ends up absent. A null collection
                    // throws, which rolls back the transaction and surfaces as DatabaseException.
                    foreach (var productId in deletedProducts)
                    {
                        KegAlcoholProducts
                            .Where(item => item.ProductId == productId)
                            .Delete();
                    }

                    transaction.Commit();
                }
            });
        }
        #endregion

        #region MenuItemProductInfos

        /// <summary>
        /// Returns the table itself as a deferred query; only building it runs inside the wrapper.
        /// Rows are read when the caller enumerates it, on this connection.
        /// </summary>
        public IQueryable<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos() =>
            ExecuteDatabaseOperation(() => MenuItemProductInfos);

        public void UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    // Replaces the whole table: first every existing row is deleted, then the new
                    // set is inserted. An empty collection leaves the table empty once committed.
                    MenuItemProductInfos.Delete();
                    
                    foreach (var product in newProducts)
                    {
                        // Each item must be the concrete MenuItemProductInfoEntityItem. Any other
                        // implementation fails the cast, which rolls back the delete as well.
                        MenuItemProductInfos.DataContext.Insert((MenuItemProductInfoEntityItem)product);
                    }
                    
                    transaction.Commit();
                }
            });
        }
        
        /// <summary>
        /// Updates the IsUse flags in one transaction. A null or empty list returns immediately.
        /// </summary>
        public void UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid MenuItemProductInfoId, bool IsUse)> productsUpdates)
        {
            if (productsUpdates == null || !productsUpdates.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    foreach (var update in productsUpdates)
                    {
                        // The extra IsUse != update.IsUse condition skips rows that already have
                        // the target value, so those rows are not written again.
                        MenuItemProductInfos
                            .Where(info => info.Id == update.MenuItemProductInfoId && info.IsUse != update.IsUse)
                            .Set(info => info.IsUse, update.IsUse)
                            .Update();
                    }

                    transaction.Commit();
                }
            });
        }

        public void ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Only rows whose RawProductId equals their own MenuItemId, and equals productId,
                // get the new expiration. Rows that use the product as an ingredient of a
                // different menu item are not changed.
                MenuItemProductInfos
                    .Where(item => item.RawProductId == item.MenuItemId && item.RawProductId == productId)
                    .Set(x => x.Expiration, expiration)
                    .Update();
            });
        }
        #endregion

        #region CommonMarkSales

        public List<ICommonMarkSaleEntityItem> GetCommonMarkSales() =>
            ExecuteDatabaseOperation(() => CommonMarkSales.ToList<ICommonMarkSaleEntityItem>());

        public void CreateCommonMarkSale(string gtin, Guid productId, decimal amount, DateTime saleDateTime, Guid orderId, string chequeNumber, string cafeSessionNumber,
            string productGroup)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Inserts one sale row from the given values; no lookup for an existing identical
                // sale is made.
                var item = new CommonMarkSaleEntityItem(gtin, productId, amount, saleDateTime, orderId, chequeNumber, cafeSessionNumber, productGroup);
                CommonMarkSales.DataContext.Insert(item);
            });
        }

        /// <summary>
        /// Links sales to their document ids one pair at a time inside a transaction. A null or
        /// empty list does nothing.
        /// </summary>
        public void UpdateCommonMarkSaleDocumentId(List<(Guid salesId, Guid documentId)> salesAndDocumentIds)
        {
            if (salesAndDocumentIds == null || !salesAndDocumentIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    foreach (var salesAndDocumentId in salesAndDocumentIds)
                    {
                        // Each pair updates its own sale row. An unknown sale id just matches
                        // nothing, and the other pairs still apply.
                        CommonMarkSales
                            .Where(item => item.Id == salesAndDocumentId.salesId)
                            .Set(x => x.DocumentId, salesAndDocumentId.documentId)
                            .Update();
                    }

                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Deletes the listed sales in one IN-based statement after the null-or-empty guard.
        /// </summary>
        public void RemoveCommonMarkSales(IReadOnlyCollection<Guid> salesIds)
        {
            if (salesIds == null || !salesIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                CommonMarkSales
                    .Where(item => salesIds.Contains(item.Id))
                    .Delete();
            });
        }

        public void RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string chequeSession)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Deletes every sale matching all five values, so several identical sales can be
                // removed at once. chequeSession is compared with CafeSessionNumber, and the
                // decimal amount must match exactly.
                CommonMarkSales
                    .Where(sale => sale.Gtin == gtin &&
                                   sale.ProductId == productId &&
                                   sale.Amount == amount &&
                                   sale.OrderId == orderId &&
                                   sale.CafeSessionNumber == chequeSession)
                    .Delete();
            });
        }
        #endregion

        #region OsuDocument

        public List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments() => 
            ExecuteDatabaseOperation(() => ChestnyZnakOsuDocuments.ToList<IChestnyZnakOsuDocumentEntityItem>());
        
        public Guid CreateNewOsuDocument(DateTime creationDateTime, string productGroup)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // A new document starts with a null state. The Id taken from the entity is
                // returned for the update methods below.
                var item = new ChestnyZnakOsuDocumentEntityItem(creationDateTime, productGroup, default(ChestnyZnakDocumentInfoState?));
                ChestnyZnakOsuDocuments.DataContext.Insert(item);
                return item.Id;
            });
        }

        public void UpdateOsuDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Stores the new state and the document id issued by ChestnyZnak in one UPDATE.
                ChestnyZnakOsuDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Set(x => x.DocumentId, chestnyZnakDocumentId)
                    .Update();
            });
        }

        public void UpdateOsuDocumentStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Stores the state and the error text for this document together.
                ChestnyZnakOsuDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Set(x => x.ErrorDescription, errorDescription)
                    .Update();
            });
        }

        public void UpdateStateOsuDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Changes only the state. An unknown id updates nothing.
                ChestnyZnakOsuDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Update();
            });
        }

        public void UpdateOsuDocumentRequestDateTime(Guid documentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Stamps the local client time as the request time of this document.
                ChestnyZnakOsuDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.RequestDateTime, DateTime.Now)
                    .Update();
            });
        }

        public void RemoveOsuDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            // A null or empty set returns early; otherwise all listed documents are deleted in one
            // statement.
            if (documentIds == null || !documentIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakOsuDocuments
                    .Where(item => documentIds.Contains(item.Id))
                    .Delete();
            });
        }
        #endregion

        #region WithdrawalDocument

        public List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments() =>
            ExecuteDatabaseOperation(() => ChestnyZnakWithdrawalDocuments.ToList<IChestnyZnakWithdrawalDocumentEntityItem>());

        public Guid CreateWithdrawalDocument(DateTime creationDateTime, WithdrawalReason withdrawalReason, ProductGroup productGroup, string markCodes)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Stores markCodes exactly as given and leaves the link to a draught-beer document
                // null. The linked form is written by CreateDraughtBeerWithdrawalDocument.
                var item = new ChestnyZnakWithdrawalDocumentEntityItem(creationDateTime, withdrawalReason, productGroup, markCodes, default(Guid?));
                ChestnyZnakWithdrawalDocuments.DataContext.Insert(item);
                return item.Id;
            });
        }

        public void UpdateWithdrawalDocumentStateAndChestnyZnakDocumentId(Guid documentId, ChestnyZnakDocumentInfoState newState, Guid chestnyZnakDocumentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Writes the state and the document id issued by ChestnyZnak together.
                ChestnyZnakWithdrawalDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Set(x => x.DocumentId, chestnyZnakDocumentId)
                    .Update();
            });
        }

        public void UpdateWithdrawalDocumentStateAndErrorDescriptionDocument(Guid documentId, ChestnyZnakDocumentInfoState newState, string errorDescription)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Writes the state and the error text together.
                ChestnyZnakWithdrawalDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Set(x => x.ErrorDescription, errorDescription)
                    .Update();
            });
        }

        public void UpdateStateWithdrawalDocument(Guid documentId, ChestnyZnakDocumentInfoState newState)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Changes only the state of the withdrawal document.
                ChestnyZnakWithdrawalDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.State, newState)
                    .Update();
            });
        }

        public void UpdateWithdrawalDocumentRequestDateTime(Guid documentId)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Sets the request time from the local client clock.
                ChestnyZnakWithdrawalDocuments
                    .Where(item => item.Id == documentId)
                    .Set(x => x.RequestDateTime, DateTime.Now)
                    .Update();
            });
        }

        public void RemoveWithdrawalDocuments(IReadOnlyCollection<Guid> documentIds)
        {
            // Guards against a null or empty id set before the IN-based delete.
            if (documentIds == null || !documentIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                ChestnyZnakWithdrawalDocuments
                    .Where(item => documentIds.Contains(item.Id))
                    .Delete();
            });
        }
        #endregion

        /// <summary>
        /// Empties the keg-product, amount and tap tables together. Opened bottles, documents and
        /// sales are not touched.
        /// </summary>
        public void ClearTapsVolumesAndProducts()
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {                    
                    // All three deletes share one transaction, so a failure partway through
                    // restores all three tables.
                    KegAlcoholProducts.Delete();
                    Amounts.Delete();
                    KegTaps.Delete();

                    transaction.Commit();
                }
            });
        }
        
        #region OrderSaleData

        public List<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId)
        {
            // Returns only the sale data rows of this order, materialized into a list.
            return ExecuteDatabaseOperation(() => OrderSaleDataEntities.Where(x => x.OrderId == orderId).ToList<IOrderSaleDataEntityItem>());
        }
        
        public List<IOrderSaleDataEntityItem> GetAllOrderSaleData()
        {
            return ExecuteDatabaseOperation(() => OrderSaleDataEntities.ToList<IOrderSaleDataEntityItem>());
        }

        public void AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Each item is cast to the concrete entity type while the bulk copy enumerates
                // them. A different implementation fails the cast and surfaces as
                // DatabaseException.
                OrderSaleDataEntities.DataContext.BulkCopy(orderSaleDataEntityItems.Cast<OrderSaleDataEntityItem>());
            });
        }

        /// <summary>
        /// Overwrites ClosedVolume and CocktailsVolume with absolute values, one row per tuple,
        /// inside one transaction.
        /// </summary>
        public void UpdateOrderSaleData(IReadOnlyCollection<(Guid orderSaleDataId, int closedVolume, int cocktailsVolume)> orderSaleDataEntityItems)
        {
            if (orderSaleDataEntityItems == null || !orderSaleDataEntityItems.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    foreach (var (orderSaleDataId, closedVolume, cocktailsVolume) in orderSaleDataEntityItems)
                    {
                        // Values are replaced, not added. For example, the tuple (id, 3, 1) stores
                        // 3 and 1 whatever the row held before.
                        OrderSaleDataEntities
                            .Where(item => item.Id == orderSaleDataId)
                            .Set(x => x.ClosedVolume, closedVolume)
                            .Set(x => x.CocktailsVolume, cocktailsVolume)
                            .Update();
                    }

                    transaction.Commit();
                }
            });
        }

        public void RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds)
        {
            // A null or empty id set returns without querying; otherwise one DELETE removes all
            // listed rows.
            if (orderSaleDataIds == null || !orderSaleDataIds.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                OrderSaleDataEntities
                    .Where(item => orderSaleDataIds.Contains(item.Id))
                    .Delete();
            });
        }
        
        #endregion
        
        #region PackedBeerMarkSales

        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales() =>
            ExecuteDatabaseOperation(() => PackedBeerMarkSales.ToList<IPackedBeerMarkSaleEntityItem>());

        /// <summary>
        /// Selects only sales still in the Waiting state, meaning those not yet handed on to EGAIS.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais() =>
            ExecuteDatabaseOperation(() => PackedBeerMarkSales.Where(x => x.EgaisSendState == EgaisSendState.Waiting).ToList<IPackedBeerMarkSaleEntityItem>());

        /// <summary>
        /// Inserts one packed-beer sale row per unit sold, all inside one transaction.
        /// </summary>
        public void CreatePackedBeerMarkSales(Guid productId, DateTime saleDateTime, Guid orderId, string cafeSessionNumber, int amount)
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    // The loop counts amount down. For example, 3 inserts three identical-looking
                    // rows, while zero or a negative value inserts none but still commits.
                    while (amount > 0)
                    {
                        var item = new PackedBeerMarkSaleEntityItem(productId, saleDateTime, orderId, cafeSessionNumber);
                        PackedBeerMarkSales.DataContext.Insert(item);
                        amount--;
                    }
                    
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Marks the listed order sale data rows, not packed-beer sales, as sent to the server. A
        /// null or empty set does nothing.
        /// </summary>
        public void SetSentToServerData(IReadOnlyCollection<Guid> entityIds)
        {
            if (entityIds == null || !entityIds.Any())
            {
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                OrderSaleDataEntities
                    .Where(x => entityIds.Contains(x.Id))
                    .Set(x => x.IsSentToServer, true)
                    .Update();
            });
        }
        
        public void RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    // Loads the order's sales into a list first, so the deletes below do not run
                    // while that query's result is still being read.
                    foreach (var sale in PackedBeerMarkSales.Where(s => s.OrderId == orderId).ToList())
                    {
                        // A sale already past Waiting stops the whole removal. The exception
                        // leaves the transaction uncommitted, so sales deleted earlier in the loop
                        // are restored.
                        if (sale.EgaisSendState != EgaisSendState.Waiting)
                        {
                            throw new DbRemoveCommonMarkSaleException(
                                $"Packed beer sale with (ProductId = [{sale.ProductId}], SaleDateTime = [{sale.SaleDateTime}], OrderId = [{orderId}], CafeSessionNumber = [{sale.CafeSessionNumber}]) already send to egais.");
                        }
                        
                        // Deletes the loaded entity by its key.
                        PackedBeerMarkSales.DataContext.Delete(sale);
                    }
                    
                    // Committed only when every sale of the order was still Waiting.
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Sets the EGAIS send state for the listed packed-beer sales in one UPDATE after the
        /// null-or-empty guard.
        /// </summary>
        public void UpdateBeerMarkSaleEgaisSendState(List<Guid> documentIds, EgaisSendState egaisSendState)
        {
            if (documentIds == null || !documentIds.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                PackedBeerMarkSales
                    .Where(item => documentIds.Contains(item.Id))
                    .Set(x => x.EgaisSendState, egaisSendState)
                    .Update();
            });
        }
        #endregion

        #region LocalReturnVolume

        public List<ILocalReturnVolumeEntityItem> GetLocalReturnVolume() =>
            ExecuteDatabaseOperation(() => LocalReturnVolumeEntities.ToList<ILocalReturnVolumeEntityItem>());

        public void AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Every item must be the concrete LocalReturnVolumeEntityItem, because the cast
                // happens while the bulk copy enumerates the collection.
                LocalReturnVolumeEntities.DataContext.BulkCopy(entityItems.Cast<LocalReturnVolumeEntityItem>());
            });
        }

        /// <summary>
        /// Sets an absolute cocktails volume for each product id in one transaction. All rows of
        /// that product get the same value.
        /// </summary>
        public void UpdateLocalReturnVolumes(params (Guid productId, int cocktailsVolume)[] productVolumes)
        {
            if (productVolumes == null || !productVolumes.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                using (var transaction = BeginTransaction())
                {
                    foreach (var productVolume in productVolumes)
                    {
                        // A product with no row is not inserted here; the update simply matches
                        // nothing.
                        LocalReturnVolumeEntities
                            .Where(item => item.ProductId == productVolume.productId)
                            .Set(x => x.CocktailsVolume, productVolume.cocktailsVolume)
                            .Update();
                    }

                    transaction.Commit();
                }
            });
        }

        public void DeleteLocalReturnVolumes(params Guid[] productIds)
        {
            // A null or empty params array returns early; otherwise all rows for the given
            // products are deleted together.
            if (productIds == null || !productIds.Any())
            {
                return;
            }
            
            ExecuteDatabaseOperation(() =>
            {
                LocalReturnVolumeEntities
                    .Where(item => productIds.Contains(item.ProductId))
                    .Delete();
            });
        }
        #endregion

        #region VersionDb

        /// <summary>
        /// Добавить номер миграции.
        /// </summary>
        public void AddVersionDb(int migrationMaxNumber)
        {
            ExecuteDatabaseOperation(() =>
            {
                // Returns without change if the key row already exists, so repeated calls keep the
                // first stored number. GetVersionDb reads this row with Single, which fails as
                // DatabaseException when no row or more than one row has the key; call
                // ContainsVersionDb first.
                if (VersionDb.Any(x => x.Key == "LastRunnedDbMigration"))
                {
                    return;
                }

                var item = new VersionDbEntityItem(migrationMaxNumber);
                VersionDb.DataContext.Insert(item);
            });
        }

        /// <summary>
        /// Overwrites the number and local time on the key row. If AddVersionDb has not run yet, no
        /// row exists and the update changes nothing.
        /// </summary>
        public void UpdateVersionDb(int migrationNumber)
        {
            ExecuteDatabaseOperation(() => VersionDb
                .Where(item => item.Key == "LastRunnedDbMigration")
                .Set(x => x.Number, migrationNumber)
                .Set(x => x.DateTime, DateTime.Now)
                .Update());
        }

        /// <summary>
        /// Получить версию.
        /// </summary>
        public int GetVersionDb()=> ExecuteDatabaseOperation(() => VersionDb.Single(item => item.Key == "LastRunnedDbMigration").Number);

        /// <summary>
        /// Проверка есть ли номер миграции
        /// </summary>
        public bool ContainsVersionDb() => ExecuteDatabaseOperation(() => VersionDb.Any(item => item.Key == "LastRunnedDbMigration"));

        #endregion

        /// <summary>
        /// Обертка для работы с базой. Для выполнения запроса на получение данных.
        /// </summary>
        private T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            // Used by the methods that return a value; every exception from the query is handled
            // below.
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                // The full message chain goes only to the log.
                log.Value.ErrorFormat("Database operation failed: {0}", ex.ExceptionMessages());
                // The caller gets a DatabaseException carrying only the localized message; the
                // original exception is not attached.
                throw new DatabaseException(UIResources.DatabaseError);
            }
        }
        
        /// <summary>
        /// Обертка для работы с базой. Для выполнения запроса на занесение данных.
        /// </summary>
        private void ExecuteDatabaseOperation(Action action)
        {
            // Used by the methods that change data. Any transaction opened inside the action is
            // already disposed when an exception reaches these handlers.
            try
            {
                action.Invoke();
            }
            catch (DbRemoveCommonMarkSaleException)
            {
                // This exception from RemovePackedBeerMarksByOrderId is rethrown unchanged and
                // without logging, so callers can tell an already-sent sale apart from a database
                // failure.
                throw;
            }
            catch (Exception ex)
            {        
                // Every other failure is logged with its messages and replaced by the generic
                // localized DatabaseException.
                log.Value.ErrorFormat("Database operation failed: {0}", ex.ExceptionMessages());
                throw new DatabaseException(UIResources.DatabaseError);
            }
        }
        
        /// <summary>
        /// Each accessor calls GetTable on every use, which creates a new query root on this
        /// connection. Queries built from it therefore join any transaction open on the instance.
        /// </summary>
        private ITable<TapKegEntityItem> KegTaps => GetTable<TapKegEntityItem>();
        private ITable<OpenForBottlingEntityItem> OpenForBottlingEntities => GetTable<OpenForBottlingEntityItem>();
        private ITable<AmountEntityItem> Amounts => GetTable<AmountEntityItem>();
        private ITable<ChestnyZnakDocumentInfoEntityItem> ChestnyZnakDocumentInfos => GetTable<ChestnyZnakDocumentInfoEntityItem>();
        private ITable<KegAlcoholProductEntityItem> KegAlcoholProducts => GetTable<KegAlcoholProductEntityItem>();
        private ITable<MenuItemProductInfoEntityItem> MenuItemProductInfos => GetTable<MenuItemProductInfoEntityItem>();
        private ITable<ChestnyZnakOsuDocumentEntityItem> ChestnyZnakOsuDocuments => GetTable<ChestnyZnakOsuDocumentEntityItem>();
        private ITable<ChestnyZnakWithdrawalDocumentEntityItem> ChestnyZnakWithdrawalDocuments => GetTable<ChestnyZnakWithdrawalDocumentEntityItem>();
        private ITable<CommonMarkSaleEntityItem> CommonMarkSales => GetTable<CommonMarkSaleEntityItem>();
        private ITable<VersionDbEntityItem> VersionDb => GetTable<VersionDbEntityItem>();
        private ITable<OrderSaleDataEntityItem> OrderSaleDataEntities => GetTable<OrderSaleDataEntityItem>();
        private ITable<PackedBeerMarkSaleEntityItem> PackedBeerMarkSales => GetTable<PackedBeerMarkSaleEntityItem>();
        private ITable<LocalReturnVolumeEntityItem> LocalReturnVolumeEntities => GetTable<LocalReturnVolumeEntityItem>();
    }
}
