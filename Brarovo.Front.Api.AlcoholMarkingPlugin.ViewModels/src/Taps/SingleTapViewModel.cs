/*
 * Shows one tap's details, read through from the wrapped ITapViewModel, and lets the user
 * disconnect its keg. The disconnect command opens a yes/no popup; on yes it calls the disconnect
 * action with the tap's Id and replaces the popup with a success or error message. Closing tells
 * the caller whether a disconnect succeeded while the window was open.
 */
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps
{
  internal sealed class SingleTapViewModel : WindowViewModelBase<ISingleTapViewModel>, ISingleTapViewModel
  {
    private readonly ITapViewModel tapViewModel;
    private bool isTapChanged;

    public SingleTapViewModel([NotNull] ITapViewModel tapViewModel,
      [NotNull] Action<Guid> disconnectingKegAction, [NotNull] Action<bool> closeAction)
    {
      this.tapViewModel = tapViewModel;

      CloseCommand = new Command(() => closeAction(isTapChanged));

      // The command parameter is ignored.
      DisconnectingKegCommand = new Command<IReadOnlyList<IDocumentViewModel>>(_ =>
      {
        PopupContent = new YesNoMessageViewModel(UIResources.Confirmation,
          UIResources.ConfirmationDisconnectingKeg,
          result =>
          {
            // A "no" answer only removes the popup.
            if (!result)
            {
              PopupContent = null;
              return;
            }

            try
            {
              disconnectingKegAction(tapViewModel.Id);
              PopupContent = new OkMessageViewModel(UIResources.Message,
                string.Format(UIResources.TapIsDisconnectedFormat, Name), () => PopupContent = null, false);
              // Set only after the action returns without throwing, so a failed disconnect leaves
              // the keg disconnectable and the close result false; the notification then refreshes
              // CanDisconnectingKeg, which now reads false.
              isTapChanged = true;
              RaisePropertyChanged(nameof(CanDisconnectingKeg));
            }
            catch (Exception e)
            {
              // Any exception from the action is shown by its message; both message popups clear
              // themselves when acknowledged.
              PopupContent = new OkMessageViewModel(UIResources.Error,
                e.Message, () => PopupContent = null, false);
            }
          });
      });
    }

    public override string Title { get; set; } = UIResources.SingleTapTitle;

    /// <summary>
    /// These detail properties read straight through to the tap view model and raise no change
    /// notifications of their own.
    /// </summary>
    public string Name => tapViewModel.Name;

    public string ProductName => tapViewModel.ProductName;

    public string CommodityMark => tapViewModel.CommodityMark;

    public DateTime? DateTime => tapViewModel.DateTime;

    public DateTime? Expiration => tapViewModel.Expiration;

    public DateTime? RequestDateTime => tapViewModel.RequestDateTime;

    public string DocumentStatus => tapViewModel.DocumentStatus;

    public string DocumentDescription => tapViewModel.DocumentDescription;

    /// <summary>
    /// A keg is on the tap (it has a marking code) and has not been disconnected in this window.
    /// </summary>
    public bool CanDisconnectingKeg => !isTapChanged && !string.IsNullOrEmpty(CommodityMark);

    public ICommand CloseCommand { get; }

    public ICommand DisconnectingKegCommand { get; }
  }
}
