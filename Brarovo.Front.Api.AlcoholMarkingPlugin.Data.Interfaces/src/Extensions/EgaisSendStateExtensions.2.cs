/*
 * Gives the localized status text for an EGAIS write-off state; the waiting state reads
 * differently for packed beer.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class EgaisSendStateExtensions
    {
        public static string GetUserString(this Enums.EgaisSendState state, bool isPackedBeer)
        {
            switch (state)
            {
                // For packed beer, WaitingForChecking reads as ready for write-off, and otherwise
                // as waiting for the Chestny Znak document check; None and BeforeSend share this
                // value and show the same texts.
                case Enums.EgaisSendState.WaitingForChecking:
                    return isPackedBeer 
                        ? AlcoholMarkingPlugin.Localization.UIResources.ReadyForEgaisWriteOff
                        : AlcoholMarkingPlugin.Localization.UIResources.WaitingCheckingChestnyZnakDocument;
                case Enums.EgaisSendState.EgaisWriteOffActCreated:
                    return AlcoholMarkingPlugin.Localization.UIResources.EgaisWriteOffActCreated;
                case Enums.EgaisSendState.EgaisWriteOffActNotCreated:
                    return AlcoholMarkingPlugin.Localization.UIResources.EgaisWriteOffActNotCreated;
                case Enums.EgaisSendState.CreatingEgaisWriteOffActCancelled:
                    return AlcoholMarkingPlugin.Localization.UIResources.CreatingEgaisWriteOffActCancelled;
                // Any number outside the four defined states throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
