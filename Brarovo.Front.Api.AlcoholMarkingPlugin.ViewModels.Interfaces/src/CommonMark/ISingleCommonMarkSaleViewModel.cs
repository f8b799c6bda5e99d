/*
 * Window view model for a single marked-goods sale, with a close command. Its fields match
 * ICommonMarkSaleViewModel by name and type, but it does not inherit that interface. A change to
 * one interface therefore has to be copied to the other by hand.
 */
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    public interface ISingleCommonMarkSaleViewModel : IWindowViewModelBase<ISingleCommonMarkSaleViewModel>
    {
        #region Написанное руками

        ICommand CloseCommand { get; }

        #endregion

        #region Сгенерированное

        string Gtin { get; }
        string ProductName { get; }
        decimal Amount { get; }
        DateTime SaleDateTime { get; }
        string CafeSessionNumber { get; }
        string ChequeNumber { get; }
        string DocumentState { get; }
        DateTime? DocumentRequestDateTime { get; }
        string DocumentDescription { get; }

        #endregion
    }
}
