/*
 * Shows one tap's details and lets the user disconnect its keg after confirmation. The read-only
 * properties forward to the wrapped tap model, while the confirmation, result and error dialogs
 * are shown one at a time through PopupContent. The close callback receives whether a disconnect
 * succeeded while this window was open, so the caller can decide whether to reload its data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps
{
    /// <summary>
    /// ViewModel для окна ввода одной точки розлива
    /// </summary>
    internal sealed class SingleTapViewModel : WindowViewModelBase<ISingleTapViewModel>, ISingleTapViewModel
    {
        public override string Title { get; set; } = UIResources.SingleTapTitle;

        private readonly ITapViewModel tapViewModel;

        /// <summary>
        /// Set only after disconnectingKegAction returns without throwing; it never goes back to
        /// false.
        /// </summary>
        private bool isTapChanged;

        public SingleTapViewModel(ITapViewModel tapViewModel, Action<Guid> disconnectingKegAction, Action<bool> closeAction)
        {
            this.tapViewModel = tapViewModel;
            CloseCommand = new Command(() => { closeAction(isTapChanged); });

            // The command parameter is ignored; the tap to disconnect is always the wrapped tap's
            // Id.
            DisconnectingKegCommand = new Command<IReadOnlyList<IDocumentViewModel>>(_ =>
            {
                PopupContent = new Message.YesNoMessageViewModel(
                    UIResources.Confirmation,
                    UIResources.ConfirmationDisconnectingKeg,
                    result =>
                    {
                        // Declining clears the popup and leaves the tap untouched.
                        if (!result)
                        {
                            PopupContent = null;
                            return;
                        }
                        try
                        {
                            disconnectingKegAction(tapViewModel.Id);

                            PopupContent = new Message.OkMessageViewModel(
                               UIResources.Message,
                               string.Format(UIResources.TapIsDisconnectedFormat,this.Name),
                               () => { PopupContent = null; });

                            // Set after the success popup is shown. A thrown disconnect skips this
                            // line, so the close callback then reports false unless an earlier
                            // attempt succeeded.
                            this.isTapChanged = true;
                        }
                        catch (Exception e)
                        {
                            // Any exception from the disconnect is shown with its message instead
                            // of propagating out of the command.
                            PopupContent = new Message.OkMessageViewModel(UIResources.Error, e.Message,
                                () => { PopupContent = null; });
                        }
                    });
            });
        }
        public string Name => tapViewModel.Name;
        public string ProductName => tapViewModel.ProductName;
        public string CommodityMark => tapViewModel.CommodityMark;
        public DateTime? DateTime => tapViewModel.DateTime;
        public DateTime? Expiration => tapViewModel.Expiration;
        public DateTime? RequestDateTime => tapViewModel.RequestDateTime;
        public string DocumentStatus => tapViewModel.DocumentStatus;
        public string DocumentDescription => tapViewModel.DocumentDescription;
        public ICommand CloseCommand { get; }
        public ICommand DisconnectingKegCommand { get; }
    }
}
