/*
 * Declares the strong-alcohol workflow. It prompts through a view manager for EANs and excise
 * stamps and selects products for bottling. It queues cocktail volumes from order sale data and
 * reads cheque and session details from a cash register result. It splits products into those sent
 * to the UTM and those not sent, processes closed volumes and rolls back sent products. It reports
 * excise stamp statuses and allocates a required volume in millilitres as (stamp, ean, volume)
 * entries plus a remaining volume.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects;
using StrongAlcoholProductForBottling = Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects.StrongAlcoholProductForBottling;
using Brarovo.Front.Api.UI;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Organization.Sections;
using System;
using Brarovo.Front.Api.Data.Egais;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces
{
    public interface IStrongAlcoholOperations
    {
        /// <summary>
        /// Both productId and isCocktailVolume are nullable, so a caller may leave either of them
        /// without a value.
        /// </summary>
        bool IsAddedProductForBottling(IViewManager viewManager, Guid? productId, string productName, bool? isCocktailVolume);
        void AddCocktailVolumesIntoQueue(List<IOrderSaleDataEntityItem> orderSaleData, IRestaurantSection restaurantSection, DateTime chequeDateTime); 
        /// <summary>
        /// The returned string has the same type as the ean argument of GetSelectedProductByEan, so
        /// the two calls can be chained.
        /// </summary>
        string GetEnteredEan(IViewManager viewManager);
        StrongAlcoholProductForBottling GetSelectedProductByEan(IViewManager viewManager, string ean);
        /// <summary>
        /// Every parameter after the view manager is optional: productName null, millis 0,
        /// exciseStampsCount 0, isCocktail null, checkOpenedDate false. A call that passes only the
        /// view manager gets all of these defaults.
        /// </summary>
        string GetEnteredExciseStamp(IViewManager viewManager, string productName = null, int millis = 0, int exciseStampsCount = 0, bool? isCocktail = null, bool checkOpenedDate = false);
        List<StrongAlcoholProductForBottling> GetOpenForBottlingData(IViewManager viewManager, IList<IMenuItemProductInfoEntityItem> menuItemProductInfoEntityItems);
        List<StrongAlcoholProductForBottling> GetProductsForExciseStampVolumeChange(IViewManager viewManager, IOpenForBottlingEntityItem openedBottle);
        /// <summary>
        /// Has the same signature as TryGetDataFromDevice. Results come back through the bool
        /// return and the out parameters, and by C# rules each out parameter is assigned even when
        /// the method returns false.
        /// </summary>
        bool TryGetCashRegisterData(ICashRegisterInfo device, PostResult result, out int chequeNumber, out int sessionNumber, out string deviceNumber, out int? sessionStatus);
        /// <summary>
        /// The map is keyed by the (stamp, menuItemId, productId) triple, so one stamp can appear
        /// under several menu items and products.
        /// </summary>
        (List<StrongAlcoholProduct> sentProducts, Dictionary<(string exciseStamp, Guid menuItemId, Guid productId), string> unsentProuductNames) GetSentToUtmStrongAlcoholProducts(List<StrongAlcoholProduct> strongAlcoholProducts, ChequeTaskData chequeTaskData, bool isRefund);
        /// <summary>
        /// Takes the same product list, cheque data and refund flag as
        /// GetSentToUtmStrongAlcoholProducts, but returns nothing.
        /// </summary>
        void ProcessVolumesIntoClosed(List<StrongAlcoholProduct> strongAlcoholProducts, ChequeTaskData chequeTaskData, bool isRefund);
        /// <summary>
        /// sessionStatus is a nullable int, so a device result can leave the session status without
        /// a value.
        /// </summary>
        bool TryGetDataFromDevice(ICashRegisterInfo device, PostResult result, out int chequeNumber, out int sessionNumber, out string deviceNumber, out int? sessionStatus);
        void SendAllUnsentExciseStampsStatusToServer();
        /// <summary>
        /// Receives the open-for-bottling items as they were before an update, together with the
        /// status time and the ExciseStatus to send.
        /// </summary>
        void SendExciseStatusDataToServer(IList<IOpenForBottlingEntityItem> beforeUpdateOpenForBottlings, DateTime statusDTime, ExciseStatus exciseStatus);

        (List<(string exciseStamp, string ean, int volume)> allocations, int remainingVolumeMl) CalculateDirectAllocation(
            Guid productId,
            int requiredVolumeMl,
            ISet<string> excludeStamps,
            bool isCocktails,
            IList<IOpenForBottlingEntityItem> openForBottlingProducts,
            decimal localReturnVolumeLiters = 0,
            Dictionary<string, decimal> inMemoryUsedLiters = null);

        /// <summary>
        /// The sentProducts argument has the same type as the sentProducts list that
        /// GetSentToUtmStrongAlcoholProducts returns, and the result is a list of the same product
        /// type.
        /// </summary>
        List<StrongAlcoholProduct> RollbackUtmSentProducts(List<StrongAlcoholProduct> sentProducts, ChequeTaskData chequeTaskData);
    }
}
