/*
 * Backs a two-button question window whose answer reaches the caller through one callback. The Yes
 * command calls it with true and the No command with false. Button captions fall back to localized
 * defaults, and the remaining flags carry button order and style choices to the view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    internal sealed class YesNoMessageViewModel : WindowViewModelBase<IYesNoMessageViewModel>, IYesNoMessageViewModel
    {
        public YesNoMessageViewModel(string title, string message, Action<bool> closeAction, string yesText = null, string noText = null, bool isReverseButtons = false, bool isUseAlternativeStyle = false, bool isUseErrorStyle = false)
        {
            Title = title;
            Message = message;

            // Both commands call the same closeAction, and the lambdas call it only when a button
            // runs, so the constructor itself never invokes it.
            YesCommand = new Command(() => { closeAction(true); });
            NoCommand = new Command(() => { closeAction(false); });

            // Only null falls back to the resource text; an empty string is kept as given and
            // shows a blank caption.
            YesText = yesText ?? UIResources.Yes;
            NoText = noText ?? UIResources.No;
            IsReverseButtons = isReverseButtons;
            IsUseAlternativeStyle = isUseAlternativeStyle;
            IsUseErrorStyle = isUseErrorStyle;
        }

        public string Message { get; }
        public string YesText { get; set; }
        public string NoText { get; set; }
        public bool IsReverseButtons { get; set; }
        public override string Title { get; set; }
        public bool IsUseAlternativeStyle { get; set; }
        public bool IsUseErrorStyle { get; set; }
        public ICommand YesCommand { get; }
        public ICommand NoCommand { get; }
    }
}
