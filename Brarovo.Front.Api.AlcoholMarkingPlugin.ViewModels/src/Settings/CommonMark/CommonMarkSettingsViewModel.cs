/*
 * Holds common mark settings as values that can be set only in an object initializer and cannot
 * change afterwards; the view models above read them through the interface.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Settings.CommonMark
{
    public sealed class CommonMarkSettingsViewModel : ImmutableObject, ICommonMarkSettingsViewModel
    {
        public bool IsUseCateringMark { get; init; }
        public bool IsUseBeerSettingsInCommonMark { get; init; }
        public string Inn { get; init; }
        public string Certificate { get; init; }
        public bool IsUseDirectOsuDocumentSubmission { get; init; }
    }
}
