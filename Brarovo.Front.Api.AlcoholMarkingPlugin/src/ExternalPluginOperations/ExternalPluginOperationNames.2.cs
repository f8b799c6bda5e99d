namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
    /// <summary>
    /// Имена внешних операций доступа к плагину, описанных в API перспективного программного продукта
    /// </summary>
    /// <remarks>
    /// Используются для вызова не только из фронта, но и из других устройств
    /// <see cref="IPluginExternOperationsRegistrator"/>
    /// </remarks>
    public static class ExternalPluginOperationNames
    {
        /// <summary>
        /// Внешняя операция для добавления крана в плагин
        /// </summary>
        public const string AddTap = "AddTap";

        /// <summary>
        /// Внешняя операция для удаления крана из плагина
        /// </summary>
        public const string RemoveTap = "RemoveTap";

        /// <summary>
        /// Внешняя операция для редактирования названия крана в плагине
        /// </summary>
        public const string EditTapName = "EditTapName";

        /// <summary>
        /// Внешняя операция для фиксации в плагине оприходования бочки пива
        /// </summary>
        public const string AddKegOnTap = "AddKegOnTap";

        /// <summary>
        /// Внешняя операция для фиксации в плагине создания акта розничной продажи разливного пива. Используется в случае ошибки при проведении предыдущего акта
        /// </summary>
        public const string RecreateDraughtBeerDocument = "RecreateDraughtBeerDocument";

        /// <summary>
        /// Внешняя операция для фиксации в плагине создания акта розничной продажи разливного пива путем списания с бочки остатка
        /// </summary>
        public const string CreateDraughtBeerWithdrawalDocument = "CreateDraughtBeerWithdrawalDocument";

        /// <summary>
        /// Внешняя операция для фиксации в плагине съема бочки пива
        /// </summary>
        public const string RemoveKegFromTap = "RemoveKegFromTap";

        /// <summary>
        /// Внешняя операция для получения всех кранов и их объема
        /// </summary>
        public const string GetAllKegTaps = "GetAllKegTaps";

        /// <summary>
        /// Внешняя операция для получения крана по id
        /// </summary>
        public const string GetTapById = "GetTapById";

        /// <summary>
        /// Внешняя операция для фиксации того, что в плагин добавлена закрытая акцизная марка, которая имеет объем
        /// </summary>
        public const string AddAmount = "AddAmount";

        /// <summary>
        /// Внешняя операция для удаления объема
        /// </summary>
        public const string RemoveAmount = "RemoveAmount";

        /// <summary>
        /// Внешняя операция для получения объемов
        /// </summary>
        public const string GetAllAmounts = "GetAllAmounts";

        /// <summary>
        /// Внешняя операция для получения конфигурации
        /// </summary>
        public const string GetConfig = "GetConfig";

        /// <summary>
        /// Внешняя операция для сохранения конфигурации
        /// </summary>
        public const string SaveConfig = "SaveConfig";

        /// <summary>
        /// Внешняя операция для получения всех документов
        /// </summary>
        public const string GetAllDocuments = "GetAllDocuments";

        /// <summary>
        /// Внешняя операция для получения документов по марке
        /// </summary>
        public const string GetDocumentsByCommodityMark = "GetDocumentsByCommodityMark";

        /// <summary>
        /// Внешняя операция для получения данных о пиве в меню из бэк-офиса
        /// </summary>
        public const string GetAllKegAlcoholProducts = "GetAllKegAlcoholProducts";

        /// <summary>
        /// Внешняя операция для обновления данных о пиве в меню из бэк-офиса
        /// </summary>
        public const string UpdateKegAlcoholProducts = "UpdateKegAlcoholProducts";

        /// <summary>
        /// Внешняя операция для получения данных о разливном пиве в меню
        /// </summary>
        public const string GetKegMenuItemProductInfos = "GetKegMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для получения данных о пиве в меню
        /// </summary>
        public const string GetPackedBeerAlcoholMenuItemProductInfos = "GetPackedBeerAlcoholMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для обновления данных о пиве в меню
        /// </summary>
        public const string UpdateMenuItemProductInfos = "UpdateMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для обновления данных о том какие позиции в меню выбраны для использования
        /// </summary>
        public const string UpdateMenuItemProductInfosIsUse = "UpdateMenuItemProductInfosIsUse";

        /// <summary>
        /// Внешняя операция для обновления данных о сроке годности в маркировки пива 
        /// </summary>
        public const string ChangeMenuItemProductInfoExpiration = "ChangeMenuItemProductInfoExpiration";

        /// <summary>
        /// Внешняя операция для очистки осточков на кранах из вкладки остатки текущего срока
        /// </summary>
        public const string ClearTapsVolumesAndProducts = "ClearTapsVolumesAndProducts";

        /// <summary>
        /// Внешняя операция для добавления к осточков на кранах номера партии акцизной марки
        /// </summary>
        public const string AddOpenForBottling = "AddOpenForBottling";

        /// <summary>
        /// Внешняя операция для получения даты начала действия всех сохранённых в плагине марок. Если во внешней операции был передан номер serie, то даты действия возвращаются только по нему. В противном случае даты действия будут возвращены для всех хранящихся в плагине марок
        /// </summary>
        public const string GetExciseStampOpenedDate = "GetExciseStampOpenedDate";

        /// <summary>
        /// Внешняя операция для получения данных о крепком алкоголе в меню
        /// </summary>
        public const string GetStrongAlcoholMenuItemProductInfos = "GetStrongAlcoholMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для получения данных о множественных массовых долях спирта в продукте (крепкий алкоголь - коктейли, ликеры)
        /// </summary>
        public const string GetCocktailLiquorMenuItemProductInfos = "GetCocktailLiquorMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для проверки достаточности объема
        /// </summary>
        public const string IsEnoughVolume = "IsEnoughVolume";

        /// <summary>
        /// Operation names are matched by their string value, not by the member name, so renaming a
        /// value breaks any front or device that already calls it. This one returns all stored
        /// open-for-bottling entries added through AddOpenForBottling.
        /// </summary>
        public const string GetAllOpenForBottlingEntities = "GetAllOpenForBottlingEntities";
        /// <summary>
        /// Blocks strong alcohol volumes that belong to closed orders, so those volumes are not
        /// counted as free when IsEnoughVolume is checked.
        /// </summary>
        public const string BlockStrongAlcoholClosedOrderVolumes = "BlockStrongAlcoholClosedOrderVolumes";
        /// <summary>
        /// Blocks strong alcohol volumes used by cocktails, where one product can carry several
        /// alcohol mass fractions (see GetCocktailLiquorMenuItemProductInfos).
        /// </summary>
        public const string BlockStrongAlcoholCocktailVolumes = "BlockStrongAlcoholCocktailVolumes";

        /// <summary>
        /// Внешняя операция для изменения остатка по объему в каком либо документе
        /// </summary>
        public const string ChangeExciseStampVolume = "ChangeExciseStampVolume";

        /// <summary>
        /// Внешняя операция для изменения остатка по объему и массовой доле спирта в каком либо документе
        /// </summary>
        public const string ChangeExciseStampVolumeAndProduct = "ChangeExciseStampVolumeAndProduct";

        /// <summary>
        /// Внешняя операция для отправки выбранных актов продаж в ЕГАИС
        /// </summary>
        public const string SendSelectedDocuments = "SendSelectedDocuments";

        /// <summary>
        /// Внешняя операция для проверки возможности отправки в ЕГАИС разливного пива
        /// </summary>
        public const string CheckForEgaisSelectedDraughtBeerDocuments = "CheckForEgaisSelectedDraughtBeerDocuments";

        /// <summary>
        /// Внешняя операция для удаления выбранного документа 
        /// </summary>
        public const string DeleteSelectedDocument = "DeleteSelectedDocument";

        /// <summary>
        /// Внешняя операция для получения общей ошбики последней операции по отправке актов продаж в ЕГАИС
        /// </summary>
        public const string GetCommonError = "GetCommonError";

        /// <summary>
        /// Внешняя операция для создания акта продажи
        /// </summary>
        public const string CreateCommonMarkSale = "CreateCommonMarkSale";

        /// <summary>
        /// Внешняя операция для создания документов ОСУ по остаткам ОИУ и остаткам в плагине
        /// </summary>
        public const string CreateOsuDocuments = "CreateOsuDocuments";

        /// <summary>
        /// Внешняя операция для проверки статуса документов ОСУ 
        /// </summary>
        public const string CheckOsuDocumentsState = "CheckOsuDocumentsState";

        /// <summary>
        /// Внешняя операция для удаления акта продажи
        /// </summary>
        public const string RemoveCommonMarkSale = "RemoveCommonMarkSale";

        /// <summary>
        /// Внешняя операция для получения всех документов ОСУ
        /// </summary>
        public const string GetAllOsuDocuments = "GetAllOsuDocuments";

        /// <summary>
        /// Внешняя операция для получения всех актов продаж
        /// </summary>
        public const string GetCommonMarkSales = "GetCommonMarkSales";

        /// <summary>
        /// Внешняя операция для получения данных о позициях в меню без фильтрации по спиртосодержащим позициям текущего меню
        /// </summary>
        public const string GetAllMenuItemProductInfos = "GetAllMenuItemProductInfos";

        /// <summary>
        /// Внешняя операция для отправки сообщения о необходимости обновления меню 
        /// </summary>
        public const string LoadNomenclature = "LoadNomenclature";

        /// <summary>
        /// Внешняя операция для получения всех актов списания
        /// </summary>
        public const string GetAllWithdrawalDocuments = "GetAllWithdrawalDocuments";

        /// <summary>
        /// Внешняя операция для создания документа списания
        /// </summary>
        public const string CreateWithdrawalDocument = "CreateWithdrawalDocument";

        /// <summary>
        /// Returns every stored order sale record. The next five operations form the full read,
        /// add, update and remove set for the same records, so any change to the record shape
        /// concerns all of them.
        /// </summary>
        public const string GetAllOrderSaleData = "GetAllOrderSaleData";
        /// <summary>
        /// Returns the sale record of a single order.
        /// </summary>
        public const string GetOrderSaleData = "GetOrderSaleData";
        /// <summary>
        /// Stores a new order sale record. Whether a record with the same order is replaced or
        /// rejected is decided by the handler, not by this name.
        /// </summary>
        public const string AddOrderSaleData = "AddOrderSaleData";
        /// <summary>
        /// Overwrites an existing order sale record.
        /// </summary>
        public const string UpdateOrderSaleData = "UpdateOrderSaleData";
        /// <summary>
        /// Deletes an order sale record. Done after the order's marks are no longer needed, for
        /// example together with RemovePackedBeerMarksByOrderId.
        /// </summary>
        public const string RemoveOrderSaleData = "RemoveOrderSaleData";
        /// <summary>
        /// Marks stored data as already sent to the server so it is not sent again.
        /// </summary>
        public const string SetSentToServerData = "SetSentToServerData";
        /// <summary>
        /// Updates whether excise stamps are available on the front side.
        /// </summary>
        public const string UpdateExciseStampsAvailabilityInFront = "UpdateExciseStampsAvailabilityInFront";
        /// <summary>
        /// Updates whether excise stamps are available on the transport module side. This is kept
        /// apart from the front flag because the two sides can disagree.
        /// </summary>
        public const string UpdateExciseStampsAvailabilityInUtm = "UpdateExciseStampsAvailabilityInUtm";
        /// <summary>
        /// Updates the per-stamp sent-to-server flag, as opposed to SetSentToServerData, which
        /// works on stored sale data.
        /// </summary>
        public const string UpdateExciseStampsIsSentToServer = "UpdateExciseStampsIsSentToServer";
        /// <summary>
        /// Returns all packed beer mark sales kept in the plugin.
        /// </summary>
        public const string GetAllPackedBeerMarkSales = "GetAllPackedBeerMarkSales";
        /// <summary>
        /// Records packed beer mark sales. These are later picked up by
        /// GetPackedBeerMarkSalesSendToEgais.
        /// </summary>
        public const string CreatePackedBeerMarkSales = "CreatePackedBeerMarkSales";
        /// <summary>
        /// Removes all packed beer marks tied to one order id, so a cancelled or rebuilt order
        /// leaves no marks behind.
        /// </summary>
        public const string RemovePackedBeerMarksByOrderId = "RemovePackedBeerMarksByOrderId";
        /// <summary>
        /// Adds volumes returned locally. They are kept separately from keg and stamp volumes.
        /// </summary>
        public const string AddLocalReturnVolumes = "AddLocalReturnVolumes";
        /// <summary>
        /// Changes previously added local return volumes.
        /// </summary>
        public const string UpdateLocalReturnVolumes = "UpdateLocalReturnVolumes";
        /// <summary>
        /// Deletes local return volumes.
        /// </summary>
        public const string DeleteLocalReturnVolumes = "DeleteLocalReturnVolumes";
        /// <summary>
        /// Callers must send the exact string value shown here. The member name is used only inside
        /// the code.
        /// </summary>
        public const string GetLocalReturnVolumes = "GetLocalReturnVolume";
        /// <summary>
        /// Selects the packed beer mark sales that are due to be reported to the state alcohol
        /// registry.
        /// </summary>
        public const string GetPackedBeerMarkSalesSendToEgais = "GetPackedBeerMarkSalesSendToEgais";
        /// <summary>
        /// Creates write-off acts in the state alcohol registry for packed beer, using the sales
        /// selected by GetPackedBeerMarkSalesSendToEgais.
        /// </summary>
        public const string CreatePackedBeerEgaisWriteOffActs = "CreatePackedBeerEgaisWriteOffActs";

    }
}
