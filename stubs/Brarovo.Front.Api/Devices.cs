// Stand-in for the host SDK (Brarovo.Front.Api): cheque tasks, fiscal results and the cheque task processor contract.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    /// <summary>
    /// A cheque the host is about to print (or has printed) on a cash register.
    /// </summary>
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
        public DateTime OperationTime { get; set; }
        public string DocumentType { get; set; }
        public List<ChequeSale> Sales { get; set; }
    }

    /// <summary>
    /// An FFD 1.1 correction cheque made while paying an order.
    /// </summary>
    public class Ffd11CorrectionTask : ChequeTask
    {
    }

    /// <summary>
    /// One line of a cheque.
    /// </summary>
    public class ChequeSale
    {
        public ChequeSale(string name, string code, decimal? price, decimal? amount, string guestName, int? section, decimal? vat,
            decimal? discountSum, decimal? increaseSum, decimal? sum, int? taxId, ChequeTransferType transferType)
        {
            Name = name;
            Code = code;
            Price = price;
            Amount = amount;
            GuestName = guestName;
            Section = section;
            Vat = vat;
            DiscountSum = discountSum;
            IncreaseSum = increaseSum;
            Sum = sum;
            TaxId = taxId;
            TransferType = transferType;
        }

        public string Name { get; set; }
        public string Code { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public string GuestName { get; set; }
        public int? Section { get; set; }
        public decimal? Vat { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? IncreaseSum { get; set; }
        public decimal? Sum { get; set; }
        public int? TaxId { get; set; }
        public ChequeTransferType TransferType { get; set; }
        public Guid ProductId { get; set; }
        public bool IsTaxable { get; set; }
        public string Comment { get; set; }
        public string CommodityCode { get; set; }
        public string CommodityMark { get; set; }
        public decimal? Discount { get; set; }
        public decimal? Increase { get; set; }
        public string ItemCategory { get; set; }
        public string Contractor { get; set; }
        public string GtinCode { get; set; }
        public string TaricCode { get; set; }
        public Ffd12ChequeSaleData Ffd12 { get; set; }
        public KzChequeSaleData KzChequeSaleData { get; set; }
        public UkraineChequeSaleData UkraineChequeSaleData { get; set; }
        public UzChequeSaleData UzChequeSaleData { get; set; }
        public bool IsCalculated { get; set; }
        public bool IsSplitVat { get; set; }
    }

    /// <summary>
    /// The FFD 1.2 data of a cheque line: the marking code with its attributes.
    /// </summary>
    public class Ffd12ChequeSaleData
    {
        public Ffd12ChequeSaleData(string markingCode, int? status = null, bool isFractionalAmount = false, long? amountNumerator = null,
            long? amountDenominator = null, int? unit = null)
        {
            MarkingCode = markingCode;
            Status = status;
            IsFractionalAmount = isFractionalAmount;
            AmountNumerator = amountNumerator;
            AmountDenominator = amountDenominator;
            Unit = unit;
        }

        public string MarkingCode { get; set; }
        public int? Status { get; set; }
        public bool IsFractionalAmount { get; set; }
        public long? AmountNumerator { get; set; }
        public long? AmountDenominator { get; set; }
        public int? Unit { get; set; }
    }

    /// <summary>
    /// Kazakhstan's data of a cheque line.
    /// </summary>
    public class KzChequeSaleData
    {
    }

    /// <summary>
    /// Ukraine's data of a cheque line.
    /// </summary>
    public class UkraineChequeSaleData
    {
    }

    /// <summary>
    /// Uzbekistan's data of a cheque line.
    /// </summary>
    public class UzChequeSaleData
    {
    }

    public enum ChequeTransferType
    {
        Undefined,
        Put,
        DoNotTransfer,
        Credit,
        LegalEntity,
        PrepaidCertificate,
        PrepaidCreditCard
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }

    public class ErrorResult : PostResult
    {
        public ErrorResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// What a cheque task processor wants changed before the cheque is printed: the lines to print
    /// instead of the task's own (null keeps them).
    /// </summary>
    public class BeforeDoChequeActionResult
    {
        public List<ChequeSale> Sales { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public class CashRegisterChequeExtensions
    {
    }
}

namespace Brarovo.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService os, IViewManager viewManager);
        BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
    }
}
