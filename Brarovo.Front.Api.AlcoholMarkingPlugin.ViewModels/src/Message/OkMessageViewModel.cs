/*
 * Describes a one-button message window: title, text, style flags and a close command that the
 * view binds to.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message
{
    public sealed class OkMessageViewModel : WindowViewModelBase<IOkMessageViewModel>, IOkMessageViewModel
    {
        /// <summary>
        /// All settings are fixed at construction, and only Title can be changed afterwards.
        /// </summary>
        public OkMessageViewModel(string title, string message, Action closeAction = null, bool useAlternativeStyle = false,
            bool isOkDefault = true, bool isError = false)
        {
            Title = title;
            Message = message;
            UseAlternativeStyle = useAlternativeStyle;
            IsOkDefault = isOkDefault;
            IsError = isError;
            // Without a close action, the command falls back to the base window's close hook,
            // which is read when the command runs; if that hook is null, pressing OK does nothing.
            CloseCommand = new Command(closeAction ?? delegate { CloseBaseWindowAction?.Invoke(); });
        }

        public string Message { get; }

        public override string Title { get; set; }

        public ICommand CloseCommand { get; }

        public bool UseAlternativeStyle { get; }

        /// <summary>Whether OK is the window's default button (pressed by Enter, e.g. a scanner's).</summary>
        public bool IsOkDefault { get; }

        /// <summary>Whether the message reports an error.</summary>
        public bool IsError { get; }
    }
}
