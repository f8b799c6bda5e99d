/*
 * Window view model for one document's detail window. It repeats the row fields, flattens the
 * linked withdrawal document into prefixed properties, and offers close, send, check, delete and
 * recreate commands with matching Can flags.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    public interface ISingleDocumentViewModel : IWindowViewModelBase<ISingleDocumentViewModel>
    {
        Guid Id { get; }
        string ProductName { get; }
        string CommodityMark { get; }
        DateTime CreationDateTime { get; }
        DateTime? ExpirationDateTime { get; }
        DateTime? RequestDateTime { get; }
        /// <summary>
        /// Unlike IDocumentViewModel, status appears only as text, with no
        /// ChestnyZnakDocumentInfoState value.
        /// </summary>
        string DocumentStatusString { get; }
        string ProductGroupString { get; }
        string WithdrawalReasonString { get; }
        Guid? ChestnyZnakDocumentId { get; }
        string ChestnyZnakErrorDescription { get; }
        EgaisSendState EgaisSendState { get; }
        string EgaisSendStateString { get; }
        decimal? Volume { get; }
        /// <summary>
        /// These are flattened copies of the linked withdrawal document's fields, typed nullable
        /// where the type allows, so a view must handle a missing value for each.
        /// </summary>
        DateTime? WithdrawalDraughtBeerDocumentCreationDateTime { get; }
        DateTime? WithdrawalDraughtBeerDocumentRequestDateTime { get; }
        string WithdrawalDraughtBeerDocumentDocumentStatusString { get; }
        Guid? WithdrawalDraughtBeerDocumentChestnyZnakDocumentId { get; }
        string WithdrawalDraughtBeerDocumentChestnyZnakErrorDescription { get; }
        /// <summary>
        /// A view can bind these flags to enable the commands below, but this interface does not
        /// tie them to the commands' CanExecute.
        /// </summary>
        bool CanSendToChestnyZnak { get; }
        bool CanDelete { get; }
        bool CanRecreate { get; }
        ICommand CloseCommand { get; }
        ICommand SendToChestnyZnakCommand { get; }
        ICommand CheckSelectedInEgaisCommand { get; }
        ICommand DeleteCommand { get; }
        ICommand RecreateCommand { get; }
        bool IsKegDocument { get; }
        bool IsSendKegBeerEgaisWriteOffActs { get; }
        bool IsRequiredToSend { get; }
    }
}
