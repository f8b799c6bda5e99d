/*
 * Turns a Chestny Znak withdrawal document entity into a document view model for display. Ids,
 * timestamps, the raw state, and the external document id and error text are copied unchanged. The
 * state, product group and withdrawal reason also get user-facing strings through their
 * GetUserString extensions.
 */
#region Imports

using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

#endregion

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    internal static class ChestnyZnakWithdrawalDocumentEntityItemExtensions
    {
        #region Public methods

        public static IDocumentViewModel ToViewModel(this IChestnyZnakWithdrawalDocumentEntityItem entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // DocumentStatus keeps the raw enum next to its display string, so callers can compare
            // states without parsing text. CanSend depends only on state: every state other than
            // Completed allows the document to be sent again.
            return new DocumentViewModel
            {
                Id = entity.Id,
                CreationDateTime = entity.CreationDateTime,
                RequestDateTime = entity.RequestDateTime,
                DocumentStatus = entity.State,
                DocumentStatusString = entity.State.GetUserString(),
                ChestnyZnakDocumentId = entity.DocumentId,
                ChestnyZnakErrorDescription = entity.ErrorDescription,
                ProductGroupString = entity.ProductGroup.GetUserString(),
                WithdrawalReasonString = entity.WithdrawalReason.GetUserString(),
                CanSend = entity.State != Data.Interfaces.Enums.ChestnyZnakDocumentInfoState.Completed
            };
        }

        #endregion
    }
}
