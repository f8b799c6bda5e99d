/*
 * Shows one document's details in a window by forwarding read-only properties to a wrapped
 * document view model, including those of its attached withdrawal document. Its commands call back
 * into delegates supplied by the caller. Status decides the flags: sending needs create or
 * recreate request mode, deletion needs create request mode, and recreation needs an error or
 * rejection on the document or its withdrawal document. Delete and recreate ask for confirmation
 * first, then report success or the exception message in a popup. Dismissing the success popup
 * also closes the window.
 */
using System;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;

internal sealed class SingleDocumentViewModel : WindowViewModelBase<ISingleDocumentViewModel>, ISingleDocumentViewModel
{
    /// <summary>
    /// Every forwarded property reads this model on each access, so values reflect its current
    /// state.
    /// </summary>
    private readonly IDocumentViewModel documentViewModel;
    private readonly Action<Guid> deleteAction;
    private readonly Action<Guid> recreateAction;
    private readonly Action closeAction;

    public override string Title { get; set; } = UIResources.SingleDocumentTitle;

    public SingleDocumentViewModel(
        IDocumentViewModel documentViewModel,
        Action<Guid[]> sendAction,
        Action<Guid> deleteAction,
        Action<Guid> recreateAction,
        Action<Guid[]> checkEgaisAction,
        Action closeAction,
        bool isKegDocument)
    {
        this.documentViewModel = documentViewModel;
        this.deleteAction = deleteAction;
        this.recreateAction = recreateAction;

        // Kept because the delete and recreate success popups call it after the user dismisses
        // them.
        this.closeAction = closeAction;
        CloseCommand = new Command(closeAction);

        SendToChestnyZnakCommand = new Command(() =>
        {
            // The send delegate gets a one-element array holding this document's id. The popup
            // appears only if the call returns normally.
            sendAction.Invoke(new[] {Id});
            PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.DocumentsSentCheckLater, () => { PopupContent = null; });
        });
        CheckSelectedInEgaisCommand = new Command(() =>
        {
            // A null EGAIS delegate makes this command do nothing, with no popup.
            if (checkEgaisAction != null)
            {
                checkEgaisAction.Invoke(new[] {Id});
                PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.DocumentsCheckEgaisCheckLater, () => { PopupContent = null; });
            }
        });
        DeleteCommand = new Command(DeleteMethod);
        RecreateCommand = new Command(RecreateMethod);

        IsKegDocument = isKegDocument;
        // The config is read once here, so later config changes do not affect an open window.
        IsSendKegBeerEgaisWriteOffActs = ContainerService.Instance.Resolve<IConfigService>().GetConfig().IsSendKegBeerEgaisWriteOffActs;
    }

    public Guid Id => documentViewModel.Id;

    public string ProductName => documentViewModel.ProductName;

    public string CommodityMark => documentViewModel.CommodityMark;

    public DateTime CreationDateTime => documentViewModel.CreationDateTime;

    public DateTime? ExpirationDateTime => documentViewModel.ExpirationDateTime;

    public DateTime? RequestDateTime => documentViewModel.RequestDateTime;
    
    public string DocumentStatusString => documentViewModel.DocumentStatusString;
    
    public string ProductGroupString => documentViewModel.ProductGroupString;

    public string WithdrawalReasonString => documentViewModel.WithdrawalReasonString;
    
    public Guid? ChestnyZnakDocumentId => documentViewModel.ChestnyZnakDocumentId;

    public string ChestnyZnakErrorDescription => documentViewModel.ChestnyZnakErrorDescription;

    public EgaisSendState EgaisSendState => documentViewModel.EgaisSendState;

    public string EgaisSendStateString => documentViewModel.EgaisSendStateString;

    public decimal? Volume => documentViewModel.Volume;

    /// <summary>
    /// The withdrawal-document properties are null when no withdrawal document is attached.
    /// </summary>
    public DateTime? WithdrawalDraughtBeerDocumentCreationDateTime => documentViewModel.WithdrawalDraughtBeerDocument?.CreationDateTime;

    public DateTime? WithdrawalDraughtBeerDocumentRequestDateTime => documentViewModel.WithdrawalDraughtBeerDocument?.RequestDateTime;

    public string WithdrawalDraughtBeerDocumentDocumentStatusString => documentViewModel.WithdrawalDraughtBeerDocument?.DocumentStatusString;

    public Guid? WithdrawalDraughtBeerDocumentChestnyZnakDocumentId => documentViewModel.WithdrawalDraughtBeerDocument?.ChestnyZnakDocumentId;

    public string WithdrawalDraughtBeerDocumentChestnyZnakErrorDescription => documentViewModel.WithdrawalDraughtBeerDocument?.ChestnyZnakErrorDescription;

    public bool CanSendToChestnyZnak =>
        documentViewModel.DocumentStatus is ChestnyZnakDocumentInfoState.CreateDocumentRequestMode
            or ChestnyZnakDocumentInfoState.RecreateDocumentRequestMode;

    public bool CanDelete =>
        documentViewModel.DocumentStatus == ChestnyZnakDocumentInfoState.CreateDocumentRequestMode;

    /// <summary>
    /// For example, a withdrawal document in LocalError makes this true whatever the main status
    /// is. LocalError on the main document alone does not.
    /// </summary>
    public bool CanRecreate =>
        (documentViewModel.WithdrawalDraughtBeerDocument?.DocumentStatus is ChestnyZnakDocumentInfoState.DocumentError
             or ChestnyZnakDocumentInfoState.DocumentRejected
             or ChestnyZnakDocumentInfoState.LocalError)
        || documentViewModel.DocumentStatus is ChestnyZnakDocumentInfoState.DocumentError
            or ChestnyZnakDocumentInfoState.DocumentRejected;

    public ICommand CloseCommand { get; }

    public ICommand SendToChestnyZnakCommand { get; }

    public ICommand CheckSelectedInEgaisCommand { get; }

    public ICommand DeleteCommand { get; }

    public ICommand RecreateCommand { get; }

    public bool IsKegDocument { get; }

    public bool IsSendKegBeerEgaisWriteOffActs { get; }

    /// <summary>
    /// Asks for confirmation, then deletes and reports the outcome in a follow-up popup.
    /// </summary>
    private void DeleteMethod()
    {
        PopupContent = new YesNoMessageViewModel(
            UIResources.Confirmation,
            UIResources.ConfirmationDeleteDocument,
            result =>
            {
                // The question popup is cleared first, so a "no" answer simply closes it and a
                // "yes" result replaces it with the outcome popup.
                PopupContent = null;
                if (result)
                {
                    try
                    {
                        // If the delete throws, the exception message is shown and the window
                        // stays open, because closeAction runs only from the success popup.
                        deleteAction(Id);
                        PopupContent = new OkMessageViewModel(
                            UIResources.Message,
                            string.Format(UIResources.DocumentsDeletedFormat, Id),
                            () =>
                            {
                                PopupContent = null;
                                // Runs only after the user acknowledges success.
                                closeAction();
                            });
                    }
                    catch (Exception ex)
                    {
                        PopupContent = new OkMessageViewModel(UIResources.Message, ex.Message , () =>{ PopupContent = null; });
                    }
                }
            });
    }
    
    /// <summary>
    /// Follows the same confirm, act and report flow as delete, but calls the recreate delegate.
    /// </summary>
    private void RecreateMethod()
    {
        PopupContent = new YesNoMessageViewModel(
            UIResources.Confirmation,
            UIResources.ConfirmationRecreateDocument,
            result =>
            {
                PopupContent = null;
                if (result)
                {
                    try
                    {
                        // A failure here shows the exception text and leaves the window open.
                        recreateAction(Id);
                        PopupContent = new OkMessageViewModel(
                            UIResources.Message,
                            string.Format(UIResources.DocumentRecreatedFormat, Id),
                            () =>
                            {
                                PopupContent = null;
                                closeAction();
                            });
                    }
                    catch (Exception ex)
                    {
                        PopupContent = new OkMessageViewModel(UIResources.Message, ex.Message , () =>{ PopupContent = null; });
                    }
                }
            });
    }
}
