/*
 * Backs a window that lists sales alongside a state string. It starts from the values passed in
 * and refreshes them through supplied delegates. Update re-reads both values and shows any
 * exception message in a popup. Send-all invokes the supplied action and then tells the user to
 * check back later. Picking a sale opens its detail popup, and each popup clears PopupContent when
 * dismissed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;

public sealed class CommonMarkSalesInfoViewModel : WindowViewModelBase<ICommonMarkSalesInfoViewModel>, ICommonMarkSalesInfoViewModel
{
    public override string Title { get; set; } = UIResources.Cheques;

    private ObservableCollection<ICommonMarkSaleViewModel> sales;

    private string chestnyZnakState;

    public CommonMarkSalesInfoViewModel(
        IReadOnlyCollection<ICommonMarkSaleViewModel> commonMarkSales,
        Func<IReadOnlyCollection<ICommonMarkSaleViewModel>> getCommonMarkSales,
        string chestnyZnakState,
        Func<string> getChestnyZnakState,
        Action createOsuDocumentAndCheckState)
    {
        Sales = new ObservableCollection<ICommonMarkSaleViewModel>(commonMarkSales);
        ChestnyZnakState = chestnyZnakState;

        UpdateCommand = new Command(() =>
        {
            try
            {
                // A new collection is assigned rather than the old one mutated, so the setter's
                // reference check sees a change and raises notification. If getChestnyZnakState
                // throws, Sales has already been replaced but the state keeps its old value.
                Sales = new ObservableCollection<ICommonMarkSaleViewModel>(getCommonMarkSales());
                ChestnyZnakState = getChestnyZnakState();
            }
            catch (Exception ex)
            {
                PopupContent = new OkMessageViewModel(UIResources.Error, ex.Message, () => { PopupContent = null; });
            }
        });

        SendAllToChestnyZnakCommand = new Command(() =>
        {
            // No exception handling here: if the action throws, the exception leaves the command
            // and the message popup is not shown.
            createOsuDocumentAndCheckState();
            PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.DocumentsSentCheckLater, () => { PopupContent = null; });
        });

        ShowCommonMarkSaleInfoCommand = new Command<ICommonMarkSaleViewModel>(x =>
        {
            PopupContent = new SingleCommonMarkSaleViewModel(x, () => { PopupContent = null; });
        });
    }
    
    public ObservableCollection<ICommonMarkSaleViewModel> Sales
    {
        get => sales;
        set
        {
            // ObservableCollection uses reference equality, so only assigning the same instance is
            // ignored.
            if (Equals(value, sales))
                return;
            sales = value;
            RaisePropertyChanged(nameof(Sales));
        }
    }

    public ICommand UpdateCommand { get; }

    public ICommand ShowCommonMarkSaleInfoCommand { get; }

    public ICommand SendAllToChestnyZnakCommand { get; }

    public string ChestnyZnakState
    {
        get => chestnyZnakState;
        protected set
        {
            // Strings compare by value, so re-reading an identical state raises no notification.
            if (Equals(value, chestnyZnakState))
                return;
            chestnyZnakState = value;
            RaisePropertyChanged(nameof(ChestnyZnakState));
        }
    }
}
