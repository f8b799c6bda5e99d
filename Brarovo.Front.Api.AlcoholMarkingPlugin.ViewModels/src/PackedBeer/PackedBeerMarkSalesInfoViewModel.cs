/*
 * Shows a window listing packed beer mark sales, with commands to reload the list, send all sales
 * to EGAIS, and open one sale in its own popup. Loading and sending are done by callbacks from the
 * caller. Every popup closes by setting PopupContent back to null. Whether write-off acts are sent
 * is read once from the configuration and handed to each single-sale popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    public class PackedBeerMarkSalesInfoViewModel
        : WindowViewModelBase<IPackedBeerMarkSalesInfoViewModel>,
            IPackedBeerMarkSalesInfoViewModel
    {
        private ObservableCollection<IPackedBeerMarkSaleViewModel> sales;
        public override string Title { get; set; } = UIResources.Cheques;

        public PackedBeerMarkSalesInfoViewModel(
            IReadOnlyCollection<IPackedBeerMarkSaleViewModel> packedBeerMarkSales,
            Func<IReadOnlyCollection<IPackedBeerMarkSaleViewModel>> getPackedBeerMarkSales,
            Action<Guid[]> sendSalesToEgais,
            IConfigService configService)
        {
            // The initial rows are copied into a new collection rather than used as given.
            Sales = new ObservableCollection<IPackedBeerMarkSaleViewModel>(packedBeerMarkSales);

            UpdateCommand = new Command(() =>
            {
                try
                {
                    // Replaces the whole collection instead of editing it, so the view is told
                    // through PropertyChanged on Sales rather than collection events. If the
                    // callback throws, the old list stays and the exception message is shown.
                    Sales = new ObservableCollection<IPackedBeerMarkSaleViewModel>(getPackedBeerMarkSales());
                }
                catch (Exception ex)
                {
                    PopupContent = new OkMessageViewModel(
                        UIResources.Error,
                        ex.Message,
                        () => PopupContent = null);
                }
            });

            SendAllToEgaisCommand = new Command(() =>
            {
                // Passes null instead of an ID array; the single-sale popup passes an array
                // holding one ID. The confirmation appears once the call returns, since the
                // callback gives back no result to check.
                sendSalesToEgais(null);

                PopupContent = new OkMessageViewModel(
                    UIResources.Message,
                    UIResources.SalesSentEgaisCheckLater,
                    () => PopupContent = null);
            });

            ShowPackedBeerMarkSaleInfoCommand = new Command<IPackedBeerMarkSaleViewModel>(x =>
            {
                // The popup gets the same send callback and a close action that clears this
                // window's PopupContent. The flag is read when the command runs, after the
                // constructor has set it.
                PopupContent = new SinglePackedBeerMarkSaleViewModel(
                    x,
                    sendSalesToEgais,
                    () => PopupContent = null,
                    IsSendPackedBeerEgaisWriteOffActs);
            });

            // Read only at construction, so later configuration changes do not reach an open
            // window.
            IsSendPackedBeerEgaisWriteOffActs = configService.GetConfig().IsSendPackedBeerEgaisWriteOffActs;
        }

        public ObservableCollection<IPackedBeerMarkSaleViewModel> Sales
        {
            get => sales;
            set
            {
                // ObservableCollection compares by reference here, and Update always builds a new
                // instance, so each successful reload raises the notification.
                if (Equals(value, sales)) return;
                sales = value;
                RaisePropertyChanged();
            }
        }

        public ICommand UpdateCommand { get; }
        public ICommand ShowPackedBeerMarkSaleInfoCommand { get; }
        public ICommand SendAllToEgaisCommand { get; }
        public bool IsSendPackedBeerEgaisWriteOffActs { get; }
    }
}
