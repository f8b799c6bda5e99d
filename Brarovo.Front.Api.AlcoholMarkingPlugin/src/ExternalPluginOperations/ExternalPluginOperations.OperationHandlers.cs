/*
 * Exposes keg, tap, amount, configuration, opened-bottle, menu-item, common-mark and Chestny Znak
 * document operations to callers outside the plugin by forwarding each call to a dependency
 * reached through deps and its .Value. Most methods pass a delegate and their own name to
 * ExecuteOperation, and when the service call returns nothing the delegate returns an empty byte
 * array instead. The three Json methods call the services and JsonConverter directly, and the OSU
 * methods use ExternalOperationResultHelpers.TryExecute to produce an OperationResultDto. Manual
 * Chestny Znak checks and sends run as background tasks through StartManualChestnyZnakAction. That
 * method keeps the latest task and logs failures, and uses isDisposed to tell an interruption by
 * plugin stop apart from a real error.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    public partial class ExternalPluginOperations : IDisposable
    {

        #region External plugin operations

        /// <summary>
        /// Добавить кран
        /// </summary>
        internal byte[] AddTap(string name)
        {
            // The service call returns nothing, so the lambda returns Array.Empty<byte>() to give
            // ExecuteOperation a byte[] result that matches this method's return type.
            // nameof(AddTap) is the operation name handed to ExecuteOperation.
            return ExecuteOperation(
                () =>
                {
                    // The name is forwarded as given; no null or empty check happens at this
                    // level, so any such rule belongs to the service.
                    deps.KegTapAndAmountDbOperations.Value.AddTap(name);
                    return Array.Empty<byte>();
                },
                nameof(AddTap));
        }

        /// <summary>
        /// Удалить кран
        /// </summary>
        internal byte[] RemoveTap(Guid tapId)
        {
            // Same empty-array pattern as AddTap; the tap is identified only by tapId.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.RemoveTap(tapId);
                    return Array.Empty<byte>();
                },
                nameof(RemoveTap));
        }

        /// <summary>
        /// Изменить название крана
        /// </summary>
        internal byte[] EditTapName(Guid tapId, string name)
        {
            // Both the tap id and the new name go to the service in one call, with no validation
            // here.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.EditTapName(tapId, name);
                    return Array.Empty<byte>();
                },
                nameof(EditTapName));
        }


        /// <summary>
        /// Подключить кег к крану
        /// </summary>
        internal Guid AddKegOnTap(Guid tapId, Guid productId, string markCode, DateTime dateTime, int? expiration, decimal? volume)
        {
            // This operation returns the Guid that the service's AddKegOnTap returns. The lambda
            // has no block body, so that value is the delegate's result. The nullable expiration
            // and volume are forwarded as they are, null included.
            return ExecuteOperation(
                () =>
                    deps.KegTapAndAmountDbOperations.Value.AddKegOnTap(tapId, productId, markCode, dateTime, expiration, volume),
                nameof(AddKegOnTap));
        }

        /// <summary>
        /// Пересоздать документ разливного пива
        /// </summary>
        internal Guid RecreateDraughtBeerDocument(Guid productId, string markCode, DateTime connectionDateTime, DateTime? expirationDateTime, Guid baseDocument, decimal? volume)
        {
            // The Guid returned by the service is passed back. The nullable expirationDateTime and
            // volume are forwarded unchanged, together with the baseDocument id.
            return ExecuteOperation(
                () =>
                    deps.KegTapAndAmountDbOperations.Value.RecreateDraughtBeerDocument(productId, markCode, connectionDateTime, expirationDateTime, baseDocument, volume),
                nameof(RecreateDraughtBeerDocument));
        }

        /// <summary>
        /// Создать документ вывода из оборота разливного пива
        /// </summary>
        internal byte[] CreateDraughtBeerWithdrawalDocument(string commodityMark, DateTime creationDateTime, Guid draughtBeerDocumentId)
        {
            // The mark, creation time and draught beer document id are forwarded in the same
            // order. The service's result, if any, is not used, and the method returns an empty
            // array.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.CreateDraughtBeerWithdrawalDocument(commodityMark, creationDateTime, draughtBeerDocumentId);
                    return Array.Empty<byte>();
                },
                nameof(CreateDraughtBeerWithdrawalDocument));
        }

        /// <summary>
        /// Снять кег с крана
        /// </summary>
        internal byte[] RemoveKegFromTap(Guid tapId)
        {
            // The keg is addressed through its tap, so only tapId is needed.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.RemoveKegFromTap(tapId);
                    return Array.Empty<byte>();
                },
                nameof(RemoveKegFromTap));
        }

        /// <summary>
        /// Получить все краны
        /// </summary>
        internal IList<ITapKegEntityItem> GetAllKegTaps()
        {
            // Returns the service's list as is, with no mapping.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetAllKegTaps(),
                nameof(GetAllKegTaps));
        }

        /// <summary>
        /// Получить все краны в форме Json массива
        /// </summary>
        internal byte[] GetAllKegTapsJson()
        {
            // Reads the taps directly rather than through ExecuteOperation, so whatever
            // ExecuteOperation adds does not apply here. Each item is mapped with ToJsonDto, and
            // ToList materializes the result before serialization. With no taps, SerializeToBytes
            // receives an empty list.
            return JsonConverter.SerializeToBytes(
                deps.KegTapAndAmountDbOperations
                    .Value
                    .GetAllKegTaps()
                    .Select(ToJsonDto)
                    .ToList());
        }

        /// <summary>
        /// Looks up one tap by id through ExecuteOperation and returns whatever item the service
        /// gives back for that id.
        /// </summary>
        internal ITapKegEntityItem GetTapById(Guid id)
        {
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetTapById(id),
                nameof(GetTapById));
        }

        /// <summary>
        /// Добавить объём
        /// </summary>
        internal byte[] AddAmount(decimal value)
        {
            // The value is forwarded without any range or sign check at this level.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.AddAmount(value);
                    return Array.Empty<byte>();
                },
                nameof(AddAmount));
        }

        /// <summary>
        /// Удалить объём
        /// </summary>
        internal byte[] RemoveAmount(Guid amountId)
        {
            // Amounts are removed by their Guid identifier, not by their decimal value.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.RemoveAmount(amountId);
                    return Array.Empty<byte>();
                },
                nameof(RemoveAmount));
        }

        /// <summary>
        /// Получить все объёмы
        /// </summary>
        internal IList<IAmountEntityItem> GetAllAmounts()
        {
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetAllAmounts(),
                nameof(GetAllAmounts));
        }

        /// <summary>
        /// Получить все документы
        /// </summary>
        internal IList<IChestnyZnakDocumentInfoEntityItem> GetAllDocuments()
        {
            // Returns every document the keg service holds, without filtering.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetAllDocuments(),
                nameof(GetAllDocuments));
        }

        /// <summary>
        /// Получить документы по кодам марок
        /// </summary>
        internal IList<IChestnyZnakDocumentInfoEntityItem> GetDocumentsByCommodityMark(IReadOnlyCollection<string> commodityMarks)
        {
            // The collection of marks is forwarded as is, so an empty or null collection reaches
            // the service unchanged.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetDocumentsByCommodityMark(commodityMarks),
                nameof(GetDocumentsByCommodityMark));
        }

        /// <summary>
        /// Получить конфигурацию
        /// </summary>
        internal Config GetConfig()
        {
            // Configuration comes from ConfigService, not from the keg database operations.
            return ExecuteOperation(
                () => deps.ConfigService.Value.GetConfig(),
                nameof(GetConfig));
        }

        /// <summary>
        /// Сохранить конфигурацию
        /// </summary>
        internal byte[] SaveConfig(Config config, (Guid Id, bool IsRegisterStation) terminal, bool checkConfigState = true)
        {
            // The terminal tuple pairs the terminal Id with its IsRegisterStation flag.
            // checkConfigState is true when the caller omits it and is forwarded unchanged.
            return ExecuteOperation(
                () =>
                {
                    deps.ConfigService.Value.SaveConfig(config, terminal, checkConfigState);
                    return Array.Empty<byte>();
                },
                nameof(SaveConfig));
        }

        /// <summary>
        /// Получить в форме Json признаки того, какие виды маркировки используются в конфигурации
        /// </summary>
        internal byte[] GetMarkingUsageFlagsJson()
        {
            // The configuration is read once, directly and not through ExecuteOperation. All four
            // flags below come from this single snapshot.
            Config configurationSettings = deps.ConfigService.Value.GetConfig();

            // Only these four flags are copied into the DTO, so the Json carries no other
            // configuration values.
            return JsonConverter.SerializeToBytes(new MarkingUsageFlagsDto
            {
                IsUseDraughtBeer = configurationSettings.IsUseDraughtBeer,
                IsUseStrongAlcohol = configurationSettings.IsUseStrongAlcohol,
                IsUsePackedBeer = configurationSettings.IsUsePackedBeer,
                IsUseCommonMark = configurationSettings.IsUseCommonMark
            });
        }

        /// <summary>
        /// Получить все продукты разливного пива
        /// </summary>
        internal IList<IKegAlcoholProductEntityItem> GetAllKegAlcoholProducts()
        {
            // Products come from the keg service, the same dependency that handles taps and
            // amounts.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetAllKegAlcoholProducts(),
                nameof(GetAllKegAlcoholProducts));
        }

        /// <summary>
        /// Обновить продукты разливного пива
        /// </summary>
        internal byte[] UpdateKegAlcoholProducts(IReadOnlyCollection<Guid> addedProducts, IReadOnlyCollection<Guid> deletedProducts)
        {
            // Additions and deletions go to the service together in a single call rather than as
            // separate operations.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.UpdateKegAlcoholProducts(addedProducts, deletedProducts);
                    return Array.Empty<byte>();
                },
                nameof(UpdateKegAlcoholProducts));
        }

        /// <summary>
        /// Обновить продукты разливного пива
        /// </summary>
        internal byte[] UpdateKegAlcoholProducts(UpdateKegAlcoholProductsRequest request)
        {
            // A null request, or a null list inside it, becomes an empty array. For example, a
            // request with AddedProducts = [a] and DeletedProducts = null gives added [a] and
            // deleted empty, so this overload never passes null on.
            IReadOnlyCollection<Guid> addedProducts = request?.AddedProducts ?? Array.Empty<Guid>();
            IReadOnlyCollection<Guid> deletedProducts = request?.DeletedProducts ?? Array.Empty<Guid>();
            // Delegates to the collection overload, so the ExecuteOperation wrapping happens only
            // once, under the name UpdateKegAlcoholProducts.
            return UpdateKegAlcoholProducts(addedProducts, deletedProducts);
        }

        /// <summary>
        /// Получить все позиции меню сильного алкоголя
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos()
        {
            // Strong alcohol items come from OpenForBottlingDbOperations rather than from the keg
            // service.
            return ExecuteOperation(
                () => deps.OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos(),
                nameof(GetStrongAlcoholMenuItemProductInfos));
        }

        /// <summary>
        /// Получить все позиции меню ликёрной коктейльной продукции
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos()
        {
            // Same source as the strong alcohol items; only the service method differs.
            return ExecuteOperation(
                () => deps.OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos(),
                nameof(GetCocktailLiquorMenuItemProductInfos));
        }

        /// <summary>
        /// Получить все вскрытия
        /// </summary>
        internal IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingEntities()
        {
            // The service method is named GetAllOpenForBottlingProducts, but nameof passes this
            // wrapper's own name to ExecuteOperation.
            return ExecuteOperation(
                () => deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts(),
                nameof(GetAllOpenForBottlingEntities));
        }

        /// <summary>
        /// Заблокировать объёмы сильного алкоголя для закрытого заказа
        /// </summary>
        internal byte[] BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoClosedOrder, DateTime? lastOperationDate)
        {
            // Each entry pairs an excise stamp with a volume. The whole list and the nullable
            // lastOperationDate are forwarded in one call.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholClosedOrderVolumes(volumesIntoClosedOrder, lastOperationDate);
                    return Array.Empty<byte>();
                },
                nameof(BlockStrongAlcoholClosedOrderVolumes));
        }

        /// <summary>
        /// Заблокировать объёмы сильного алкоголя для коктейлей
        /// </summary>
        internal byte[] BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoCocktails, DateTime? lastOperationDate)
        {
            // Same shape as the closed-order variant, but it goes to a separate service method for
            // cocktail volumes.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.BlockStrongAlcoholCocktailVolumes(volumesIntoCocktails, lastOperationDate);
                    return Array.Empty<byte>();
                },
                nameof(BlockStrongAlcoholCocktailVolumes));
        }

        /// <summary>
        /// Добавить вскрытия
        /// </summary>
        internal byte[] AddOpenForBottling(Guid productId, string productName, List<string> exciseStamps, string ean, DateTime openingDate, decimal volume)
        {
            // Every stamp in exciseStamps shares the single productId, productName, ean,
            // openingDate and volume passed in one call.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.AddOpenForBottling(productId, productName, exciseStamps, ean, openingDate, volume);
                    return Array.Empty<byte>();
                },
                nameof(AddOpenForBottling));
        }

        /// <summary>
        /// Получить время вскрытия
        /// </summary>
        internal DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp, bool? isCocktailsVolume)
        {
            // All three filters may be null and are forwarded as they are. The nullable DateTime
            // from the service is returned, so null reaches the caller unchanged.
            return ExecuteOperation(
                () => deps.OpenForBottlingDbOperations.Value.GetExciseStampOpenedDate(productId, exciseStamp, isCocktailsVolume),
                nameof(GetExciseStampOpenedDate));
        }

        /// <summary>
        /// Проверить хватает ли остатка
        /// </summary>
        internal bool IsEnoughVolume(Guid productId, string exciseStamp, decimal volume, bool isCocktailsVolume)
        {
            // The bool answer comes entirely from the service; isCocktailsVolume is not nullable
            // here, unlike in GetExciseStampOpenedDate.
            return ExecuteOperation(
                () => deps.OpenForBottlingDbOperations.Value.IsEnoughVolume(productId, exciseStamp, volume, isCocktailsVolume),
                nameof(IsEnoughVolume));
        }

        /// <summary>
        /// Сохранить новый объем акцизной марки
        /// </summary>
        internal byte[] ChangeExciseStampVolume(string exciseStamp, decimal volume)
        {
            // Only the volume of the stamp changes here; ChangeExciseStampVolumeAndProduct also
            // changes the product.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.ChangeExciseStampVolume(exciseStamp, volume);
                    return Array.Empty<byte>();
                },
                nameof(ChangeExciseStampVolume));
        }

        /// <summary>
        /// Сохранить новый объем и продукт акцизной марки
        /// </summary>
        internal byte[] ChangeExciseStampVolumeAndProduct(Guid productId, string name, string exciseStamp, decimal volume)
        {
            // Product id, name, stamp and volume go to the service together in a single call.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.ChangeExciseStampVolumeAndProduct(productId, name, exciseStamp, volume);
                    return Array.Empty<byte>();
                },
                nameof(ChangeExciseStampVolumeAndProduct));
        }

        /// <summary>
        /// Изменить состояние доступности акцизной марки в UTM
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInUtm(IReadOnlyCollection<string> exciseStamps, bool isActiveInUtm)
        {
            // One flag value is applied to the whole collection of stamps in one call.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInUtm(exciseStamps, isActiveInUtm);
                    return Array.Empty<byte>();
                },
                nameof(UpdateExciseStampsAvailabilityInUtm));
        }

        /// <summary>
        /// Изменить состояние доступности акцизной марки на фронте
        /// </summary>
        internal byte[] UpdateExciseStampsAvailabilityInFront(IReadOnlyCollection<string> exciseStamps, bool isActiveInFront)
        {
            // Same pattern as the UTM variant, but for the flag about availability on the front.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsAvailabilityInFront(exciseStamps, isActiveInFront);
                    return Array.Empty<byte>();
                },
                nameof(UpdateExciseStampsAvailabilityInFront));
        }

        /// <summary>
        /// Отметить марки как отправленные на сервер
        /// </summary>
        internal byte[] UpdateExciseStampsIsSentToServer(IReadOnlyCollection<string> exciseStamps, bool isSentToServer)
        {
            // The flag value is a parameter, so the same call can also clear the mark for a
            // collection of stamps.
            return ExecuteOperation(
                () =>
                {
                    deps.OpenForBottlingDbOperations.Value.UpdateExciseStampsIsSentToServer(exciseStamps, isSentToServer);
                    return Array.Empty<byte>();
                },
                nameof(UpdateExciseStampsIsSentToServer));
        }

        /// <summary>
        /// Получить позиции меню разливного пива
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetKegMenuItemProductInfos()
        {
            // Menu items for draught beer come from the keg service.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetKegMenuItemProductInfos(),
                nameof(GetKegMenuItemProductInfos));
        }

        /// <summary>
        /// Получить позиции меню пива в таре
        /// </summary>
        internal IList<IMenuItemProductInfoEntityItem> GetPackedBeerAlcoholMenuItemProductInfos()
        {
            // Packed beer items also come from the keg service, not from the open-for-bottling
            // operations.
            return ExecuteOperation(
                () => deps.KegTapAndAmountDbOperations.Value.GetPackedBeerAlcoholMenuItemProductInfos(),
                nameof(GetPackedBeerAlcoholMenuItemProductInfos));
        }

        /// <summary>
        /// Обновить позиции меню
        /// </summary>
        internal byte[] UpdateMenuItemProductInfos(IReadOnlyCollection<IMenuItemProductInfoEntityItem> newProducts)
        {
            // The whole collection of new item infos goes to the service in one call.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfos(newProducts);
                    return Array.Empty<byte>();
                },
                nameof(UpdateMenuItemProductInfos));
        }

        /// <summary>
        /// Обновить позиции меню используются ли они плагином для маркировки
        /// </summary>
        internal byte[] UpdateMenuItemProductInfosIsUse(IReadOnlyCollection<(Guid Id, bool IsUse)> productsUpdates)
        {
            // Each tuple pairs a menu item Id with its new IsUse value, and all pairs are sent in
            // one call.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.UpdateMenuItemProductInfosIsUse(productsUpdates);
                    return Array.Empty<byte>();
                },
                nameof(UpdateMenuItemProductInfosIsUse));
        }

        /// <summary>
        /// Изменить срок годности в часах для позиции меню
        /// </summary>
        internal byte[] ChangeMenuItemProductInfoExpiration(Guid productId, int expiration)
        {
            // The expiration is a non-nullable int, so this path cannot clear it; it can only set
            // a value.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.ChangeMenuItemProductInfoExpiration(productId, expiration);
                    return Array.Empty<byte>();
                },
                nameof(ChangeMenuItemProductInfoExpiration));
        }

        /// <summary>
        /// Создание продажи общей марки
        /// </summary>
        internal byte[] CreateCommonMarkSale(string gtin, Guid productId, decimal amount, DateTime saleDateTime, Guid orderId, string chequNumber, string cafeSessionNumber, string productGroup)
        {
            // All eight sale details are forwarded in order to CommonMarkDbOperations, including
            // the chequNumber and cafeSessionNumber strings.
            return ExecuteOperation(
                () =>
                {
                    deps.CommonMarkDbOperations.Value.CreateCommonMarkSale(gtin, productId, amount, saleDateTime, orderId, chequNumber, cafeSessionNumber, productGroup);
                    return Array.Empty<byte>();
                },
                nameof(CreateCommonMarkSale));
        }

        /// <summary>
        /// Создать документы ОСУ Честного знака
        /// </summary>
        internal OperationResultDto CreateOsuDocuments()
        {
            // Document creation runs synchronously inside TryExecute, so the returned
            // OperationResultDto is produced after the creation call has returned.
            // CheckOsuDocumentsState, by contrast, only starts a background task.
            return ExternalOperationResultHelpers.TryExecute(
                () => deps.ChestnyZnakExchangeManager.Value.CreateOsuDocuments());
        }

        /// <summary>
        /// Проверить состояние документов ОСУ Честного знака
        /// </summary>
        internal OperationResultDto CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null)
        {
            // The delegate that TryExecute runs only queues the check through
            // StartManualChestnyZnakAction and then returns. Exceptions thrown by the check itself
            // are caught and logged inside the background task and never reach TryExecute.
            // documents defaults to null.
            return ExternalOperationResultHelpers.TryExecute(
                () => StartManualChestnyZnakAction(
                    () => deps.ChestnyZnakExchangeManager.Value.CheckOsuDocumentsState(documents),
                    "Manual check of Chestny znak OSU documents requested by another terminal"));
        }

        /// <summary>
        /// Проверить состояние документов ОСУ Честного знака
        /// </summary>
        internal OperationResultDto CheckOsuDocumentsState(List<ChestnyZnakOsuDocumentDto> documents)
        {
            // The null-conditional keeps a null list null, so null reaches the other overload just
            // as its default does. Otherwise Cast performs a reference cast on each element as
            // ToList enumerates them, building a new list.
            IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documentsCollection = documents?
                .Cast<IChestnyZnakOsuDocumentEntityItem>()
                .ToList();

            // The variable's static type is IReadOnlyCollection, so this call binds to the
            // overload above rather than back to this one.
            return CheckOsuDocumentsState(documentsCollection);
        }

        /// <summary>
        /// Отмена продажи общей марки
        /// </summary>
        internal byte[] RemoveCommonMarkSale(string gtin, Guid productId, decimal amount, Guid orderId, string cafeSessionNumber)
        {
            return ExecuteOperation(
                () =>
                {
                    // The mark is identified by gtin, product, amount, order and cafe session; no
                    // sale time is needed, unlike in CreateCommonMarkSale.
                    deps.CommonMarkDbOperations.Value.RemoveCommonMarkSale(gtin, productId, amount, orderId, cafeSessionNumber);
                    return Array.Empty<byte>();
                },
                nameof(RemoveCommonMarkSale));
        }

        /// <summary>
        /// Получить документы ОСУ Честного знака
        /// </summary>
        internal List<IChestnyZnakOsuDocumentEntityItem> GetAllOsuDocuments()
        {
            // OSU documents are read from CommonMarkDbOperations, while creating and checking them
            // goes through ChestnyZnakExchangeManager.
            return ExecuteOperation(
                () => deps.CommonMarkDbOperations.Value.GetAllOsuDocuments(),
                nameof(GetAllOsuDocuments));
        }

        /// <summary>
        /// Получить продажи общей марки
        /// </summary>
        internal List<ICommonMarkSaleEntityItem> GetCommonMarkSales()
        {
            return ExecuteOperation(
                () => deps.CommonMarkDbOperations.Value.GetCommonMarkSales(),
                nameof(GetCommonMarkSales));
        }

        /// <summary>
        /// Получить документы на вывод из оборота
        /// </summary>
        internal List<IChestnyZnakWithdrawalDocumentEntityItem> GetAllWithdrawalDocuments()
        {
            return ExecuteOperation(
                () => deps.CommonMarkDbOperations.Value.GetAllWithdrawalDocuments(),
                nameof(GetAllWithdrawalDocuments));
        }

        /// <summary>
        /// Создать документ на вывод из оборота
        /// </summary>
        internal byte[] CreateWithdrawalDocument(DateTime creationDateTime, WithdrawalReason withdrawalReason, ProductGroup productGroup, string markCodes)
        {
            // markCodes is a single string, not a collection, and is forwarded unchanged together
            // with the reason and product group.
            return ExecuteOperation(
                () =>
                {
                    deps.CommonMarkDbOperations.Value.CreateWithdrawalDocument(creationDateTime, withdrawalReason, productGroup, markCodes);
                    return Array.Empty<byte>();
                },
                nameof(CreateWithdrawalDocument));
        }

        #region External plugin web interface operations

        /// <summary>
        /// Очистка Кегов из тапов 
        /// </summary>
        public byte[] ClearTapsVolumesAndProducts()
        {
            // Clears all taps in one service call; no tap id is taken.
            return ExecuteOperation(
                () =>
                {
                    deps.KegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
                    return Array.Empty<byte>();
                },
                nameof(ClearTapsVolumesAndProducts));
        }

        /// <summary>
        /// Получить все позиции меню
        /// </summary>
        public IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos()
        {
            // Menu items come from CommonDbOperations, unlike the filtered lists above, which come
            // from the keg and open-for-bottling services.
            return ExecuteOperation(
                () => deps.CommonDbOperations.Value.GetAllMenuItemProductInfos(),
                nameof(GetAllMenuItemProductInfos));
        }

        /// <summary>
        /// Получить все позиции меню в форме Json массива
        /// </summary>
        internal byte[] GetAllMenuItemProductInfosJson()
        {
            // Like GetAllKegTapsJson, this bypasses ExecuteOperation. It maps each item with
            // ToJsonDto and passes a materialized list to SerializeToBytes.
            return JsonConverter.SerializeToBytes(
                deps.CommonDbOperations.Value
                    .GetAllMenuItemProductInfos()
                    .Select(ToJsonDto)
                    .ToList());
        }

        /// <summary>
        /// Загрузить номенклатуру
        /// </summary>
        public int LoadNomenclature()
        {
            // Returns the int produced by the nomenclature manager's LoadNomenclature.
            return ExecuteOperation(
                () => deps.NomenclatureSynchronizationManager.Value.LoadNomenclature(),
                nameof(LoadNomenclature));
        }

        /// <summary>
        /// Отправить выбранные документы
        /// </summary>
        public byte[] SendSelectedDocuments(params Guid[] ids)
        {
            // Not wrapped in ExecuteOperation. The send is only queued, and the empty array is
            // returned right away, before any document has been sent. Because ids is a params
            // array, a call with no ids passes an empty array.
            StartManualChestnyZnakAction(
                () => deps.ChestnyZnakExchangeManager.Value.SendSelectedDocuments(ids),
                "Manual sending of Chestny znak documents requested by another terminal");
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Runs action on the thread pool and records the task in LastManualChestnyZnakAction.
        /// Failures are reported only through the log, so callers learn nothing about the outcome
        /// from the return value.
        /// </summary>
        private void StartManualChestnyZnakAction(Action action, string description)
        {
            // The start is logged before the task is queued, so this message always appears even
            // if the task fails at once.
            deps.Log.Value.Info($"{description}: started in background.");

            // Each call overwrites the stored task. An earlier task keeps running, but the
            // property no longer refers to it.
            LastManualChestnyZnakAction = Task.Run(() =>
            {
                // Every exception is caught, so the stored task completes without a fault and the
                // log is the only record of a failure.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // isDisposed is read when the exception is caught. If the plugin has already
                    // been disposed, the failure is treated as an interruption by stop and logged
                    // at Info with only the message.
                    if (isDisposed)
                    {
                        deps.Log.Value.Info($"{description} is interrupted by plugin stop: {ex.Message}");
                    }
                    else
                    {
                        // Otherwise the failure is logged at Error level together with the full
                        // exception.
                        deps.Log.Value.Error($"{description} failed.", ex);
                    }
                }
            });
        }

        /// <summary>
        /// Удаление выбранного документа
        /// </summary>
        public byte[] DeleteSelectedDocument(Guid documentId)
        {
            // Deletion runs synchronously through ExecuteOperation, unlike sending, which runs in
            // the background.
            return ExecuteOperation(
                () =>
                {
                    deps.ChestnyZnakExchangeManager.Value.DeleteSelectedDocument(documentId);
                    return Array.Empty<byte>();
                },
                nameof(DeleteSelectedDocument));
        }

        /// <summary>
        /// Получение ошибки по документам 
        /// </summary>
        public string GetCommonError(DocumentType documentType)
        {
            // Returns the string the exchange manager gives back for the requested documentType.
            return ExecuteOperation(
                () =>
                {
                    return deps.ChestnyZnakExchangeManager.Value.GetCommonError(documentType);
                },
                nameof(GetCommonError));
        }

        #endregion

        #endregion
    }
}
