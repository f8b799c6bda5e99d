/*
 * Maps each document state to a localized, user-facing status text taken from UI resources. A
 * state the switch has no case for throws instead of returning text, so every state needs both a
 * case and a resource string.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Enum
{
    /// <summary>
    /// Расширения для <see cref="ChestnyZnakDocumentInfoState"/>
    /// </summary>
    internal static class ChestnyZnakDocumentInfoStateExtensions
    {
        /// <summary>
        /// Возвращает строку с понятным пользователю статусом из enum <see cref="ChestnyZnakDocumentInfoState"/>
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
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
                default:
                    // A value with no case lands here, for example a newly added enum member or an
                    // integer cast to the enum. Callers then get an exception rather than an empty
                    // or wrong label.
                    throw new System.ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
