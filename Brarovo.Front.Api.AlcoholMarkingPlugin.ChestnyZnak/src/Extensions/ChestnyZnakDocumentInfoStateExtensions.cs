/*
 * Maps each document info state to a localized UI string from UIResources. Callers get display
 * text instead of the raw enum name.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Extensions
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
				// Unknown deliberately reuses the New text, so the UI shows both states
				// identically.
				case ChestnyZnakDocumentInfoState.Unknown:
					return UIResources.ChestnyZnakDocumentInfoStateNew;
				case ChestnyZnakDocumentInfoState.Cancelled:
					return UIResources.ChestnyZnakDocumentInfoStateCancelled;
				default:
					// Any value outside the seven listed members, such as an integer cast to the
					// enum, throws instead of returning empty text.
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}
	}
}
