/*
 * Maps a stored Chestny Znak document record to the document view model shown to the user. Its
 * fields are copied one to one, with a product name supplied by the caller and an optional
 * withdrawal record converted by its own ToViewModel.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    internal static class ChestnyZnakDocumentInfoEntityItemExtensions
    {
        #region Public methods

        /// <summary>
        /// The withdrawal document is optional; when it is null, the view gets no withdrawal
        /// document.
        /// </summary>
        public static IDocumentViewModel ToViewModel(this IChestnyZnakDocumentInfoEntityItem entity, string productName, IChestnyZnakWithdrawalDocumentEntityItem withdrawalDraughtBeerDocumentViewModel)
        {
            // A null entity is rejected before any field is read, so callers must drop missing
            // records first; a null productName is passed through unchanged.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // The creation time is taken from ConnectDateTime. Both states are kept as raw values
            // and as user strings from GetUserString. CanSend is false only for the Completed
            // state, so a document in any other state, including one with an error description,
            // can still be sent.
            return new DocumentViewModel
            {
                Id = entity.Id,
                ProductName = productName,
                CommodityMark = entity.CommodityMark,
                CreationDateTime = entity.ConnectDateTime,
                ExpirationDateTime = entity.ExpirationDateTime,
                RequestDateTime = entity.RequestDateTime,
                DocumentStatus = entity.ChestnyZnakState,
                DocumentStatusString = entity.ChestnyZnakState.GetUserString(),
                ChestnyZnakDocumentId = entity.ChestnyZnakDocumentId,
                ChestnyZnakErrorDescription = entity.ChestnyZnakErrorDescription,
                EgaisSendState = entity.EgaisSendState,
                EgaisSendStateString = entity.EgaisSendState.GetUserString(false),
                Volume = entity.Volume,
                CanSend = entity.ChestnyZnakState != Data.Interfaces.Enums.ChestnyZnakDocumentInfoState.Completed,
                WithdrawalDraughtBeerDocument = withdrawalDraughtBeerDocumentViewModel?.ToViewModel()
            };
        }

        #endregion
    }
}
