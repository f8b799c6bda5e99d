/*
 * Popup view model that shows one packed beer sale and lets the user send just that sale to EGAIS.
 * Each sale field is read through from the wrapped sale on access. Send and close go through
 * delegates from the opener; PackedBeerMarkSalesInfoViewModel passes its shared send action and a
 * reset of its own PopupContent.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    internal sealed class SinglePackedBeerMarkSaleViewModel : WindowViewModelBase<ISinglePackedBeerMarkSaleViewModel>, ISinglePackedBeerMarkSaleViewModel
    {
        private readonly IPackedBeerMarkSaleViewModel packedBeerMarkSaleViewModel;

        public override string Title { get; set; } = UIResources.SingleCheque;

        public SinglePackedBeerMarkSaleViewModel(IPackedBeerMarkSaleViewModel packedBeerMarkSaleViewModel, Action<Guid[]> sendToEgaisAction, Action closeAction)
        {
            this.packedBeerMarkSaleViewModel = packedBeerMarkSaleViewModel;

            CloseCommand = new Command(closeAction);

            SendToEgaisCommand = new Command(() =>
            {
                // Sends a one-element array holding this sale's Id, then shows the confirmation in
                // this popup's own PopupContent.
                sendToEgaisAction(new[] { Id });
                PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.SalesSentEgaisCheckLater, () => { PopupContent = null; });
            });

            // Read once at construction, like the list window's copy of the same flag.
            IsSendPackedBeerEgaisWriteOffActs = ContainerService.Instance.Resolve<IConfigService>().GetConfig().IsSendPackedBeerEgaisWriteOffActs;
        }

        public Guid Id => packedBeerMarkSaleViewModel.Id;

        public string ProductName => packedBeerMarkSaleViewModel.ProductName;

        public DateTime SaleDateTime => packedBeerMarkSaleViewModel.SaleDateTime;

        public string CafeSessionNumber => packedBeerMarkSaleViewModel.CafeSessionNumber;

        public string EgaisSendStateName => packedBeerMarkSaleViewModel.EgaisSendStateName;

        public EgaisSendState EgaisSendState => packedBeerMarkSaleViewModel.EgaisSendState;

        public ICommand SendToEgaisCommand { get; }

        /// <summary>
        /// True only for the NotSent state. It is computed from the wrapped sale on each read, and
        /// this class never changes that sale.
        /// </summary>
        public bool CanSendToEgais => packedBeerMarkSaleViewModel.EgaisSendState == EgaisSendState.NotSent;

        public bool IsSendPackedBeerEgaisWriteOffActs { get; }

        public ICommand CloseCommand { get; }
    }
}
