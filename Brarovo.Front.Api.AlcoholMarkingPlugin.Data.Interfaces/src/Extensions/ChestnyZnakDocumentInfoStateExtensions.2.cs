/*
 * Turns a Chestny Znak document state into its localized text from UIResources, for showing to the
 * user.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class ChestnyZnakDocumentInfoStateExtensions
    {
        public static string GetUserString(this Enums.ChestnyZnakDocumentInfoState state)
        {
            // The switch compares numeric values, so aliases resolve to the state they share a
            // value with: Sent and Finished, for example, take the CreatedSuccessful and CheckOk
            // texts.
            switch (state)
            {
                case Enums.ChestnyZnakDocumentInfoState.New:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateNew;
                case Enums.ChestnyZnakDocumentInfoState.CreatedSuccessful:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateCreatedSuccesful;
                case Enums.ChestnyZnakDocumentInfoState.CreatedUnsuccessful:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateCreatedUnsuccessful;
                case Enums.ChestnyZnakDocumentInfoState.CheckNotOk:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateCheckNotOk;
                case Enums.ChestnyZnakDocumentInfoState.CheckOk:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateCheckOk;
                // Empty gets the same text as New, so the user sees no difference between these
                // two states.
                case Enums.ChestnyZnakDocumentInfoState.Empty:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateNew;
                case Enums.ChestnyZnakDocumentInfoState.Cancelled:
                    return AlcoholMarkingPlugin.Localization.UIResources.ChestnyZnakDocumentInfoStateCancelled;
                // CancelErrorState, ResponseMoreOneHour and RecreateDocumentRequestMode have no
                // case here, so they throw ArgumentOutOfRangeException, as any undefined number
                // does.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
