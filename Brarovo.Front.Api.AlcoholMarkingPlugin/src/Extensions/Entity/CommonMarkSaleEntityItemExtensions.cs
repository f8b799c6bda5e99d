/*
 * Builds the view model for one marked-goods sale by combining the sale record, an optional
 * document for it and a product name looked up by the caller.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    internal static class CommonMarkSaleEntityItemExtensions
    {
        #region Public methods

        /// <summary>
        /// The document may be null when none was created for the sale yet; the state then shows a
        /// placeholder text and the date and description stay null.
        /// </summary>
        public static ICommonMarkSaleViewModel ToViewModel(this ICommonMarkSaleEntityItem entity, IChestnyZnakOsuDocumentEntityItem document, string productName)
        {
            // A null sale is rejected before any mapping; a null productName is copied as is.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // Sale fields are copied unchanged. Because of the ?? operator, the localized
            // DocumentNotCreated text is also shown when a document exists but GetUserString
            // returns null for its state. The request date and description come from the document
            // without a fallback.
            return new CommonMarkSaleViewModel
            {
                Gtin = entity.Gtin,
                ProductName = productName,
                Amount = entity.Amount,
                SaleDateTime = entity.SaleDateTime,
                CafeSessionNumber = entity.CafeSessionNumber,
                ChequeNumber = entity.ChequeNumber,
                DocumentState = document?.State.GetUserString() ?? UIResources.DocumentNotCreated,
                DocumentRequestDateTime = document?.RequestDateTime,
                DocumentDescription = document?.ErrorDescription
            };
        }

        #endregion
    }
}
