/*
 * Describes a two-button question window whose Yes and No commands both report through one
 * callback, true for Yes and false for No, so the caller decides what each answer does.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    internal sealed class YesNoMessageViewModel : WindowViewModelBase<IYesNoMessageViewModel>, IYesNoMessageViewModel
    {
        public YesNoMessageViewModel(
            string title,
            string message,
            Action<bool> closeAction,
            string yesText = null,
            string noText = null,
            bool isReverseButtons = false,
            bool isUseAlternativeStyle = false,
            bool isUseErrorStyle = false,
            bool noAsDefault = false)
        {
            Title = title;
            Message = message;
            // Both commands capture the same callback, so the caller tells the answers apart only
            // by the boolean argument.
            YesCommand = new Command(() => { closeAction.Invoke(true); });
            NoCommand = new Command(() => { closeAction.Invoke(false); });
            // A null caption falls back to the localized Yes or No string, while an empty string
            // is kept as given.
            YesText = yesText ?? UIResources.Yes;
            NoText = noText ?? UIResources.No;
            IsReverseButtons = isReverseButtons;
            IsUseAlternativeStyle = isUseAlternativeStyle;
            IsUseErrorStyle = isUseErrorStyle;
            IsNoDefault = noAsDefault;
        }

        public string Message { get; }

        public string YesText { get; set; }

        public string NoText { get; set; }

        /// <summary>
        /// Unlike Message, the captions and style flags have public setters and can be changed
        /// after construction.
        /// </summary>
        public bool IsReverseButtons { get; set; }

        public override string Title { get; set; }

        public bool IsUseAlternativeStyle { get; set; }

        public bool IsUseErrorStyle { get; set; }

        /// <summary>Whether No, rather than Yes, is the window's default button.</summary>
        public bool IsNoDefault { get; }

        public ICommand YesCommand { get; }

        public ICommand NoCommand { get; }
    }
}
