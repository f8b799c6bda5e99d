/*
 * Maps each ChestnyZnakDocumentInfoState to its localized display text from UIResources, for
 * showing document states to the user.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class ChestnyZnakDocumentInfoStateExtensions
    {
        public static string GetUserString(this ChestnyZnakDocumentInfoState state)
        {
            switch (state)
            {
                case ChestnyZnakDocumentInfoState.New:
                    return UIResources.ChestnyZnakDocumentInfoStateNew;
                case ChestnyZnakDocumentInfoState.CreatedSuccessful:
                    return UIResources.ChestnyZnakDocumentInfoStateCreatedSuccesful;
                case ChestnyZnakDocumentInfoState.CreatedUnsuccessful:
                    return UIResources.ChestnyZnakDocumentInfoStateCreatedUnsuccessful;
                case ChestnyZnakDocumentInfoState.CheckNotOk:
                    return UIResources.ChestnyZnakDocumentInfoStateCheckNotOk;
                case ChestnyZnakDocumentInfoState.CheckOk:
                    return UIResources.ChestnyZnakDocumentInfoStateCheckOk;
                // Empty has no text of its own and shows the same text as New.
                case ChestnyZnakDocumentInfoState.Empty:
                    return UIResources.ChestnyZnakDocumentInfoStateNew;
                case ChestnyZnakDocumentInfoState.Cancelled:
                    return UIResources.ChestnyZnakDocumentInfoStateCancelled;
                // Any value not listed, such as a cast integer, throws instead of returning a
                // blank label.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
