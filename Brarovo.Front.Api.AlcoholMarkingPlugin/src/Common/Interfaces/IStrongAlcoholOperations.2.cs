using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Egais;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces {
    /// <summary>
    /// Предоставляет операции по работе с данными крепкого алкоголя
    /// </summary>
    public interface IStrongAlcoholOperations {
        /// <summary>
        /// Добавляется ли продукт для розлива после проверок
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginCotext.Operations</param>
        /// <param name="productId">Guid продукта</param>   
        /// <param name="productName">Наименование продукта</param>   
        /// /// <param name="isCocktailVolume">Является ли объем коктейльным</param>  
        /// <returns></returns>
        bool IsAddedProductForBottling(IViewManager viewManager, Guid? productId, string productName, bool? isCocktailVolume);
        /// <summary>
        /// Добавление коктейльных объемов в очередь
        /// </summary>
        /// <param name="strongAlcoholProducts">Ean и время выполнения</param>
        /// <param name="restaurantSection">Зал</param>
        /// <param name="chequeDateTime">Время чека</param>
        void AddCocktailVolumesIntoQueue(List<(string Ean13, int? Millis)> strongAlcoholProducts,
            IRestaurantSection restaurantSection, DateTime chequeDateTime);
        /// <summary>
        /// Получение введенного EAN
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginCotext.Operations</param>
        /// <returns></returns>
        string GetEnteredEan(IViewManager viewManager);
        /// <summary>
        /// Получение продукта на розлив по EAN из общего списка
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginCotext.Operations</param>
        /// <param name="ean">Введенный EAN</param>
        /// <returns></returns>
        StrongAlcoholProductForBottling GetSelectedProductByEan(IViewManager viewManager, string ean);
        /// <summary>
        /// Получение введенной пользователем акцизной марки
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginCotext.Operations</param>
        /// <param name="productName">Наименование продукта</param>
        /// <param name="millis">Объем</param>
        /// <param name="exciseStampsCount">Количество акцизных марок</param>
        /// <param name="isCocktail">ТОТ объем или не ТОТ</param>
        /// <param name="checkOpenedDate">Проверка временного интервала открытия партии</param>
        string GetEnteredExciseStamp(IViewManager viewManager, string productName, int millis, int exciseStampsCount,
            bool? isCocktail, bool checkOpenedDate = false);
        /// <summary>
        /// Получение данных о продуктах алкоголя на розлив
        /// </summary>
        /// <returns>Продукты алкоголя на розлив</returns>
        List<StrongAlcoholProductForBottling> GetOpenForBottlingData(IViewManager viewManager,
            IList<IMenuItemProductInfoEntityItem> menuItemProductInfoEntityItems);
        /// <summary>
        /// Returns false when the cheque data cannot be read; the out values then should not be
        /// used. sessionStatus is nullable and may be absent even on success.
        /// </summary>
        bool TryGetCashRegisterData(ICashRegisterInfo device, PostResult result, out int chequeNumber, out int sessionNumber,
            out string deviceNumber, out int? sessionStatus);
        (List<StrongAlcoholProduct> StrongAlcoholProducts, Dictionary<(string ean13, Guid openForBottlingId, Guid productGuid), string> UnusedEanProducts)
            GetSentToUtmStrongAlcoholProducts(List<StrongAlcoholProduct> strongAlcoholProducts,
                ChequeTaskData chequeTaskData, bool isRefund);

        /// <summary>
        /// Перевод объемов в закрыты и увеличение объема для выепов с 31 по 96 (для подготовки отправки в ЧЗ)   
        /// </summary>
        /// <param name="strongAlcoholProducts">Продукты крепкого алкоголя</param>
        /// <param name="chequeTaskData">Данные задачи чека</param>
        /// <param name="isRefund">Является ли чек возвратом</param>
        void ProcessVolumesIntoClosed(List<StrongAlcoholProduct> strongAlcoholProducts,
            ChequeTaskData chequeTaskData, bool isRefund);

        /// <summary>
        /// Same outputs as TryGetCashRegisterData, taken straight from the device and its
        /// PostResult.
        /// </summary>
        bool TryGetDataFromDevice(ICashRegisterInfo device, PostResult result, out int chequeNumber, out int sessionNumber,
            out string deviceNumber, out int? sessionStatus);
        /// <summary>
        /// Sends every stored excise stamp status not yet delivered to the server.
        /// </summary>
        void SendAllUnsentExciseStampsStatusToServer();

        /// <summary>
        /// Takes the open-for-bottling records as they were before the update, with the status time
        /// and new status.
        /// </summary>
        void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime,
            ExciseStatus exciseStatus);
    }
}
