/*
 * Row view model for a ChestnyZnak document: product, mark, dates, status as an enum and as text,
 * linked document id and error, EGAIS send state and volume, all with change notification.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    public interface IDocumentViewModel : INotifyPropertyChanged
    {
        Guid Id { get; }
        string ProductName { get; }
        string CommodityMark { get; }
        DateTime CreationDateTime { get; }
        DateTime? ExpirationDateTime { get; }
        DateTime? RequestDateTime { get; }
        ChestnyZnakDocumentInfoState DocumentStatus { get; }
        string DocumentStatusString { get; }
        string ProductGroupString { get; }
        string WithdrawalReasonString { get; }
        Guid? ChestnyZnakDocumentId { get; }
        string ChestnyZnakErrorDescription { get; }
        EgaisSendState EgaisSendState { get; }
        string EgaisSendStateString { get; }
        decimal? Volume { get; }
        /// <summary>
        /// Has the same shape as this interface, so one row can nest a linked withdrawal document.
        /// </summary>
        IDocumentViewModel WithdrawalDraughtBeerDocument { get; }
        /// <summary>
        /// This is the only settable member, so code outside the row can mark whether the row may
        /// be sent.
        /// </summary>
        bool CanSend { get; set; }
    }
}
