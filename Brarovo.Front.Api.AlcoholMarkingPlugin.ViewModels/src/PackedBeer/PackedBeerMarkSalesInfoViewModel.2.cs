/*
 * Window view model that lists packed beer mark sales, with commands to reload the list, open one
 * sale in a popup and send sales to EGAIS. The caller supplies the initial list plus two
 * delegates: one fetches the current sales and one sends sales by id. The list-wide send and the
 * single-sale popup share the send delegate, and each popup opened here closes by setting
 * PopupContent back to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PackedBeer
{
    public class PackedBeerMarkSalesInfoViewModel : WindowViewModelBase<IPackedBeerMarkSalesInfoViewModel>, IPackedBeerMarkSalesInfoViewModel
    {
        private ObservableCollection<IPackedBeerMarkSaleViewModel> sales;

        public override string Title { get; set; } = UIResources.Cheques;

        public PackedBeerMarkSalesInfoViewModel(IReadOnlyCollection<IPackedBeerMarkSaleViewModel> packedBeerMarkSales, Func<IReadOnlyCollection<IPackedBeerMarkSaleViewModel>> getPackedBeerMarkSales,
            Action<Guid[]> sendSalesToEgais)
        {
            Sales = new ObservableCollection<IPackedBeerMarkSaleViewModel>(packedBeerMarkSales);

            UpdateCommand = new Command(() =>
            {
                try
                {
                    // Reload replaces the whole collection. On failure the exception message is
                    // shown and the previous list stays.
                    Sales = new ObservableCollection<IPackedBeerMarkSaleViewModel>(getPackedBeerMarkSales());
                }
                catch (Exception ex)
                {
                    PopupContent = new OkMessageViewModel(UIResources.Error, ex.Message, () => PopupContent = null);
                }
            });

            SendAllToEgaisCommand = new Command(() =>
            {
                // default passes a null id array rather than a list of ids, so what gets sent is
                // left to sendSalesToEgais. The confirmation shows once the call returns and asks
                // the user to check later.
                sendSalesToEgais(default);
                PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.SalesSentEgaisCheckLater, () => { PopupContent = null; });
            });

            ShowPackedBeerMarkSaleInfoCommand = new Command<IPackedBeerMarkSaleViewModel>(x =>
                PopupContent = new SinglePackedBeerMarkSaleViewModel(x, sendSalesToEgais, () => PopupContent = null));

            // The flag is read once here, so a config change made while the window is open is not
            // reflected.
            IsSendPackedBeerEgaisWriteOffActs = ContainerService.Instance.Resolve<IConfigService>().GetConfig().IsSendPackedBeerEgaisWriteOffActs;
        }

        public ObservableCollection<IPackedBeerMarkSaleViewModel> Sales
        {
            get => sales;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check, and
                // every newly built collection raises the notification.
                if (Equals(value, sales))
                {
                    return;
                }

                sales = value;
                RaisePropertyChanged();
            }
        }

        public System.Windows.Input.ICommand UpdateCommand { get; }

        public System.Windows.Input.ICommand ShowPackedBeerMarkSaleInfoCommand { get; }

        public System.Windows.Input.ICommand SendAllToEgaisCommand { get; }

        public bool IsSendPackedBeerEgaisWriteOffActs { get; }
    }
}
