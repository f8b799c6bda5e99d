/*
 * Maps a stored Chestny Znak document info item to a document view model, copying its fields and
 * deriving a display status string and whether the document can be sent.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    internal static class ChestnyZnakDocumentInfoEntityItemEntityItemExtensions
    {
        /// <summary>
        /// The product name comes from the caller because it is not read from the entity, and it is
        /// copied as given, null included.
        /// </summary>
        public static IDocumentViewModel ToViewModel(this IChestnyZnakDocumentInfoEntityItem entity, string productName)
        {
            // A null entity fails here with a named argument error instead of a null reference
            // inside the initializer.
            if (null == entity)
                throw new ArgumentNullException(nameof(entity));

            var model = new DocumentViewModel
            {
                Id = entity.Id,
                ProductName = productName,
                CommodityMark = entity.CommodityMark,
                ConnectDateTime = entity.ConnectDateTime,
                ExpirationDateTime = entity.ExpirationDateTime,
                RequestDateTime = entity.RequestDateTime,
                DocumentStatus = entity.ChestnyZnakState,
                DocumentStatusString = entity.ChestnyZnakState.GetUserString(),
                ChestnyZnakDocumentId = entity.ChestnyZnakDocumentId,
                ChestnyZnakErrorDescription = entity.ChestnyZnakErrorDescription,
                CanSend = entity.ChestnyZnakState != ChestnyZnakDocumentInfoState.Succes
            };

            return model;
        }
    }
}
