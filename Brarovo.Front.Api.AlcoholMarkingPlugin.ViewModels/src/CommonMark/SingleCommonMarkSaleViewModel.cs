/*
 * Shows one sale of a marked product in a window. Each data property reads from the wrapped sale
 * view model on every access instead of copying values at construction. This class adds only a
 * settable window title and a close command built from the caller's action.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark
{
    using System;
    using System.Windows.Input;
    using Core.Common;
    using Interfaces.CommonMark;
    using Localization;

    internal sealed class SingleCommonMarkSaleViewModel : WindowViewModelBase<ISingleCommonMarkSaleViewModel>,
                                                          ISingleCommonMarkSaleViewModel
    {
        /// <summary>
        /// Source of every display property, so it must be non-null before any property is read.
        /// </summary>
        private readonly ICommonMarkSaleViewModel commonMarkSaleViewModel;

        public override string Title { get; set; } = UIResources.SingleCheque;

        public SingleCommonMarkSaleViewModel(ICommonMarkSaleViewModel commonMarkSaleViewModel, 
                                             Action closeAction)
        {
            this.commonMarkSaleViewModel = commonMarkSaleViewModel;

            // The caller decides what closing does; this class only exposes that action as a
            // command.
            CloseCommand = new Command(closeAction);
        }

        public string Gtin => commonMarkSaleViewModel.Gtin;

        public string ProductName => commonMarkSaleViewModel.ProductName;

        public decimal Amount => commonMarkSaleViewModel.Amount;

        public DateTime SaleDateTime => commonMarkSaleViewModel.SaleDateTime;

        public string CafeSessionNumber => commonMarkSaleViewModel.CafeSessionNumber;

        public string ChequeNumber => commonMarkSaleViewModel.ChequeNumber;

        public string DocumentState => commonMarkSaleViewModel.DocumentState;

        /// <summary>
        /// Nullable, so a null request time from the wrapped sale is passed through unchanged.
        /// </summary>
        public DateTime? DocumentRequestDateTime => commonMarkSaleViewModel.DocumentRequestDateTime;

        public string DocumentDescription => commonMarkSaleViewModel.DocumentDescription;

        public ICommand CloseCommand { get; }
    }
}
