/*
 * Shows one packed beer mark sale in a popup. It reads every displayed field from the wrapped row
 * on each access, lets the user send just this sale to EGAIS, and reports whether sending is
 * allowed for the current send state. Closing is left entirely to the action given by the caller.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    public sealed class SinglePackedBeerMarkSaleViewModel
        : WindowViewModelBase<ISinglePackedBeerMarkSaleViewModel>,
            ISinglePackedBeerMarkSaleViewModel
    {
        /// <summary>
        /// Not copied; the read-through properties below go to it on every get.
        /// </summary>
        private readonly IPackedBeerMarkSaleViewModel packedBeerMarkSaleViewModel;
        public override string Title { get; set; } = UIResources.SingleCheque;

        public SinglePackedBeerMarkSaleViewModel(
            IPackedBeerMarkSaleViewModel packedBeerMarkSaleViewModel,
            Action<Guid[]> sendToEgaisAction,
            Action closeAction,
            bool isSendPackedBeerEgaisWriteOffActs)
        {
            this.packedBeerMarkSaleViewModel = packedBeerMarkSaleViewModel;

            CloseCommand = new Command(closeAction);

            SendToEgaisCommand = new Command(() =>
            {
                // Sends an array holding only this sale's ID. The confirmation is nested inside
                // this popup and clears only its own PopupContent, leaving the sale view open.
                sendToEgaisAction(new[] { Id });

                PopupContent = new OkMessageViewModel(
                    UIResources.Message,
                    UIResources.SalesSentEgaisCheckLater,
                    () => PopupContent = null);
            });

            IsSendPackedBeerEgaisWriteOffActs = isSendPackedBeerEgaisWriteOffActs;
        }

        public Guid Id => packedBeerMarkSaleViewModel.Id;
        public string ProductName => packedBeerMarkSaleViewModel.ProductName;
        public DateTime SaleDateTime => packedBeerMarkSaleViewModel.SaleDateTime;
        public string CafeSessionNumber => packedBeerMarkSaleViewModel.CafeSessionNumber;
        public string EgaisSendStateName => packedBeerMarkSaleViewModel.EgaisSendStateName;
        public EgaisSendState EgaisSendState => packedBeerMarkSaleViewModel.EgaisSendState;

        public ICommand SendToEgaisCommand { get; }
        /// <summary>
        /// True only for None or Error. For example, a sale in state Error can be resent, while any
        /// other state gives false. It is computed on each read and raises no change notification.
        /// </summary>
        public bool CanSendToEgais => EgaisSendState is EgaisSendState.None or EgaisSendState.Error;

        /// <summary>
        /// Supplied by the list window from its configuration at construction.
        /// </summary>
        public bool IsSendPackedBeerEgaisWriteOffActs { get; }
        public ICommand CloseCommand { get; }
    }
}
