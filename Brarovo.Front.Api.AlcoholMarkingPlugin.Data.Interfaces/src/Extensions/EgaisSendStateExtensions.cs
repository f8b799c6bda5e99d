/*
 * Gives each EgaisSendState a localized display text and decides which states still need an EGAIS
 * write-off to be sent. The decision works both as an in-memory call and inside LinqToDB queries.
 */
using System;
using System.Linq.Expressions;
using LinqToDB;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions
{
    public static class EgaisSendStateExtensions
    {
        public static string GetUserString(this EgaisSendState state, bool isPackedBeer)
        {
            switch (state)
            {
                // The same state reads differently for packed beer, which is shown as ready for
                // write-off, than for other products, which are shown as waiting for the document
                // check.
                case EgaisSendState.WaitingForChecking:
                    return isPackedBeer 
                        ? UIResources.ReadyForEgaisWriteOff 
                        : UIResources.WaitingCheckingChestnyZnakDocument;
                case EgaisSendState.EgaisWriteOffActCreated:
                    return UIResources.EgaisWriteOffActCreated;
                case EgaisSendState.EgaisWriteOffActNotCreated:
                    return UIResources.EgaisWriteOffActNotCreated;
                case EgaisSendState.CreatingEgaisWriteOffActCancelled:
                    return UIResources.CreatingEgaisWriteOffActCancelled;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// In a LinqToDB query, the call is replaced by IsRequiredToSendExpression so it can be
        /// translated to SQL. The two bodies must list the same states, or database filtering and
        /// in-memory checks will disagree.
        /// </summary>
        [ExpressionMethod(nameof(IsRequiredToSendExpression))]
        public static bool IsRequiredToSend(this EgaisSendState state) => 
            state == EgaisSendState.WaitingForChecking
            || state == EgaisSendState.EgaisWriteOffActNotCreated;

        private static Expression<Func<EgaisSendState, bool>> IsRequiredToSendExpression() =>
            state => state == EgaisSendState.WaitingForChecking
                     || state == EgaisSendState.EgaisWriteOffActNotCreated;
    }
}
