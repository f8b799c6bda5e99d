/*
 * Window view model for one packed beer sale, with a send-to-EGAIS command, its CanSendToEgais
 * flag, the write-off acts flag and close. It repeats the row's fields except Id, so the sale
 * cannot be identified through this interface.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    public interface ISinglePackedBeerMarkSaleViewModel : IWindowViewModelBase<ISinglePackedBeerMarkSaleViewModel>
    {
        string ProductName { get; }
        DateTime SaleDateTime { get; }
        string CafeSessionNumber { get; }
        string EgaisSendStateName { get; }
        EgaisSendState EgaisSendState { get; }
        ICommand SendToEgaisCommand { get; }
        bool CanSendToEgais { get; }
        bool IsSendPackedBeerEgaisWriteOffActs { get; }
        ICommand CloseCommand { get; }
    }
}
