/*
 * Handles the plugin's marking menu buttons: each public method is bound through its
 * SettingOrOperation attribute and gets the IViewManager it uses for popups and dialogs. The
 * services are resolved lazily from the container and shared by the handlers. Two handlers open
 * windows over stored data (sales joined to their OSU documents, and withdrawal documents), giving
 * the window refresh delegates and actions that run sending work on a background task. Withdrawal
 * collects a reason, a product group and scanned mark codes, then stores a new document. Two more
 * edit the INN and the signing certificate in the local config, and each handler catches any
 * exception, logs it and shows its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// log and windowsShower are not declared here; they come from BaseSettingsAndOperations.
    /// </summary>
    public sealed class MarkSettingsAndOperations : BaseSettingsAndOperations
    {
        /// <summary>
        /// Each service is resolved from ContainerService only on the first access to Value, so
        /// building this object does not need the services registered yet; Lazy's default mode
        /// makes that first resolution thread-safe, which matters because the background tasks
        /// below also touch these fields.
        /// </summary>
        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<ICommonMarkDbOperations> commonMarkOperations = new Lazy<ICommonMarkDbOperations>(() => ContainerService.Instance.Resolve<ICommonMarkDbOperations>());
        private readonly Lazy<IBarcodeHelper> barcodeHelper = new Lazy<IBarcodeHelper>(() => ContainerService.Instance.Resolve<IBarcodeHelper>());
        private readonly Lazy<IChestnyZnakExchangeManager> chestnyZnakExchangeManager = new Lazy<IChestnyZnakExchangeManager>(() => ContainerService.Instance.Resolve<IChestnyZnakExchangeManager>());

        [SettingOrOperation(SettingsAndOperationsEnum.ShowCommonMarkSalesInfo)]
        public void ShowCommonMarkSalesInfo(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Cheques}\".");

                // The same method is passed to the view model below as its refresh delegate, so
                // the first load and later reloads build the list the same way.
                var viewModels = GetCommonMarkSaleViewModels();

                // The error is read once for the first display; the lambda passed next lets the
                // window re-read it later.
                var commonError = chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Osu);
                var vm = new CommonMarkSalesInfoViewModel(
                    viewModels,
                    GetCommonMarkSaleViewModels,
                    commonError,
                    () => chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Osu),
                    () =>
                    {
                        // The action returns at once and the work runs on the thread pool, so the
                        // UI is not blocked; exceptions there are only logged, never shown to the
                        // user.
                        Task.Run(() =>
                        {
                            try
                            {
                                // Order matters: new OSU documents are created first, so the state
                                // check that follows also covers them.
                                chestnyZnakExchangeManager.Value.CreateOsuDocuments();
                                chestnyZnakExchangeManager.Value.CheckOsuDocumentsState(null);
                            }
                            catch (Exception exception)
                            {
                                log.Value.Error("Exception in CreateOsuDocumentAndCheckState()", exception);
                            }
                        });
                    });

                windowsShower.Value.Show(vm);
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while ShowCommonMarkSalesInfo button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.Withdrawal)]
        public void Withdrawal(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.WithdrawalTitle}\".");

                var withdrawalReasons = WithdrawalReasonInfo.GetWithdrawalReasonInfos();
                // First() supplies the preselected item; an empty reason list would throw here and
                // end up in the outer catch. A null result means the user cancelled.
                var withdrawalReason = viewManager.ShowChooserPopup(UIResources.SelectWithdrawalReason, withdrawalReasons.ToList(), i => i.UserName, withdrawalReasons.First(), ButtonWidth.Wide);
                if (withdrawalReason == null)
                    return;

                var productGroupInfos = ProductGroupInfo.GetProductGroupInfos();
                var productGroupInfo = viewManager.ShowChooserPopup(UIResources.SelectProductGroup, productGroupInfos.ToList(), i => i.UserName, productGroupInfos.First(), ButtonWidth.Wide);
                if (productGroupInfo == null)
                    return;

                var markCodes = new List<string>();
                while (true)
                {
                    // The prompt shows how many codes have been accepted so far; the Finish button
                    // ends the loop by submitting empty input.
                    var inputDialogResult = viewManager.ShowExtendedKeyboardDialog(string.Format(UIResources.ScanMarkAlreadeScannedFormat, markCodes.Count), "", confirmButtonText: UIResources.Finish);
                    if (inputDialogResult == null)
                    {
                        // Cancelling the dialog does not stop scanning by itself: only a confirmed
                        // cancel leaves the whole operation, otherwise the loop asks for the next
                        // code.
                        var confirmed = viewManager.ShowOkCancelPopup(UIResources.Confirmation, UIResources.ConfirmationCancelOperation);
                        if (confirmed)
                            return;
                        else
                            continue;
                    }

                    // Typed text and scanned barcodes arrive as different result types; any other
                    // type throws, which the outer catch reports and which ends the operation.
                    var strMarkCode = inputDialogResult switch
                    {
                        StringInputDialogResult r => r.Result,
                        BarcodeInputDialogResult r => r.Barcode,
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    var firstChar = strMarkCode?.FirstOrDefault();
                    // ch is null when the input is null or empty, so the comparison below is then
                    // false and no Substring is attempted.
                    var ch = (int?)firstChar ?? null;

                    // 29 is the ASCII group separator (GS) that DataMatrix scanners may put in
                    // front of a code; it is removed so the same mark is stored without it.
                    const int GroupSeparatorDataMatrix = 29;

                    if (ch == GroupSeparatorDataMatrix)
                        strMarkCode = strMarkCode?.Substring(1);

                    // Blank input, including a code that held only the separator, means Finish and
                    // ends scanning.
                    if (string.IsNullOrWhiteSpace(strMarkCode))
                        break;

                    try
                    {
                        // The returned identification code is discarded; the call serves only as a
                        // check, and a BarcodeException rejects the code and returns to scanning.
                        barcodeHelper.Value.GetIdentificationCodeFromMarkCode(strMarkCode);
                    }
                    catch (BarcodeException ex)
                    {
                        viewManager.ShowErrorPopup(ex.Message);
                        continue;
                    }

                    // Duplicates are warned about and skipped, so each code appears once in the
                    // list and in the count.
                    if (markCodes.Contains(strMarkCode))
                        viewManager.ShowOkPopup(UIResources.Warning, UIResources.CodeAlreadyScanned);
                    else
                        markCodes.Add(strMarkCode);
                }

                if (!markCodes.Any())
                {
                    viewManager.ShowErrorPopup(UIResources.ValidCodesNotScanned);
                    return;
                }

                // The confirmation repeats the chosen reason, group and code count; declining
                // leaves without saving anything.
                if (!viewManager.ShowOkCancelPopup(UIResources.Confirmation, string.Format(UIResources.WithdrawalConfirmation, withdrawalReason.UserName, productGroupInfo.UserName, markCodes.Count)))
                    return;

                // The codes are stored as one JSON string together with the local current time and
                // the chosen enum values.
                commonMarkOperations.Value.CreateWithdrawalDocument(DateTime.Now, withdrawalReason.Value, productGroupInfo.Value, JsonConverter.SerializeToString(markCodes));

                log.Value.Info($"New Withdrawal document added to processing queue: Reason - [{withdrawalReason.UserName}], ProductGroups - [{productGroupInfo.UserName}], Markcodes - [{markCodes.Count}]");

                viewManager.ShowOkPopup(UIResources.Message, UIResources.WithdrawalSuccessfullFormat);
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while Withdrawal button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakInnCommonMark)]
        public void SetChestnyZnakInnCommonMark(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Inn}\".");

                var config = configService.Value.GetConfig();

                var currentInn = config.InnCommonMark;

                // null means the keyboard was cancelled; any other text, including an empty
                // string, is saved as typed.
                var newInn = viewManager.ShowKeyboard(UIResources.EnterInn, currentInn);
                if (newInn == null)
                    return;
                
                config.InnCommonMark = newInn;
                configService.Value.SaveConfig(config);
                
                viewManager.ShowOkPopup(UIResources.Message, UIResources.InnChanged);
                log.Value.Info($"InnCommonMark changed from [{currentInn}] to [{newInn}].");
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while SetChestnyZnakInnCommonMark button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.SetCertificateNameCommonMark)]
        public void SetCertificateNameCommonMark(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.Certificate}\".");

                // The certificate can only be changed on the main terminal; other terminals get a
                // warning and nothing is read or saved.
                if (!PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal)
                {
                    viewManager.ShowOkPopup(UIResources.Warning, UIResources.SetCertificateOnlyOnMainTerminal);
                    return;
                }

                var config = configService.Value.GetConfig();

                var currentCertificateNameCommonMark = config.CertificateNameCommonMark;
                var currentCertificateCommonMarkExpiration = config.CertificateCommonMarkExpiration;

                var certificates = Signer.GetSignerCertificates();
                if (!certificates.Any())
                {
                    viewManager.ShowErrorPopup(UIResources.CertificatesForConfigNotFound);
                    return;
                }

                // Each row shows the certificate name, then on a new line the owner followed by ";
                // " when an owner is present, then the expiry date. The preselected row is the one
                // whose subject name matches the saved name and, when an expiry is saved, whose
                // expiry date also matches; with no match, nothing is preselected.
                var certificate = viewManager.ShowChooserPopup(UIResources.EnterCertificate, certificates,
                    i => $"{i.Name}{Environment.NewLine}{(string.IsNullOrWhiteSpace(i.FullNameOwner) ? string.Empty : i.FullNameOwner + "; ")}{UIResources.ValidOn} {i.ExpirationDate:dd.MM.yyy}",
                    certificates.FirstOrDefault(c => c.FullSubjectName == currentCertificateNameCommonMark && (currentCertificateCommonMarkExpiration != null ? c.ExpirationDate == currentCertificateCommonMarkExpiration : true)));
                if (certificate == null)
                    return;
                
                // Both subject name and expiry are stored, so a later certificate with the same
                // subject but a different expiry can be told apart when preselecting.
                config.CertificateNameCommonMark = certificate.FullSubjectName;
                config.CertificateCommonMarkExpiration = certificate.ExpirationDate;
                configService.Value.SaveConfig(config);

                viewManager.ShowOkPopup(UIResources.Message, UIResources.CertificateChanged);

                log.Value.Info($"CertificateNameCommonMark changed from [{currentCertificateNameCommonMark}] to [{certificate.FullSubjectName}].");
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while SetCertificateNameCommonMark button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.ShowWithdrawalDocuments)]
        public void ShowWithdrawalDocuments(IViewManager viewManager)
        {
            try
            {
                log.Value.Info($"Pressed \"{UIResources.ButtonWithdrawalDocumentsTitle}\".");

                List<IChestnyZnakWithdrawalDocumentEntityItem> documents = commonMarkOperations.Value.GetAllWithdrawalDocuments();
                var commonError = chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Withdrawal);
                var vm = new DocumentsInfoViewModel(
                    documents.Select(d => d.ToViewModel()).ToList(),
                    () =>
                    {
                        // The captured documents variable is replaced on each refresh, so it
                        // always holds the list last loaded by this window.
                        documents = commonMarkOperations.Value.GetAllWithdrawalDocuments();
                        return documents.Select(d => d.ToViewModel()).ToList();
                    },
                    commonError,
                    () => chestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Withdrawal),
                    (ids) =>
                    {
                        Task.Run(() =>
                        {
                            try
                            {
                                // The ids come from the window's selection; sending runs on a
                                // background task and its errors are only logged.
                                chestnyZnakExchangeManager.Value.SendSelectedDocuments(ids);
                            }
                            catch (Exception exception)
                            {
                                log.Value.Error("Exception in SendSelectedDocuments()", exception);
                            }
                        });
                    });

                windowsShower.Value.Show(vm);
            }
            catch (Exception ex)
            {
                log.Value.Error("Error while ShowWithdrawalDocuments button: " + ex.ExceptionMessages());
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        private IReadOnlyCollection<ICommonMarkSaleViewModel> GetCommonMarkSaleViewModels()
        {
            // Both lists are loaded up front, and each sale is matched to its OSU document by a
            // linear search over that list.
            var documents = commonMarkOperations.Value.GetAllOsuDocuments();
            var sales = commonMarkOperations.Value.GetCommonMarkSales();

            var viewModels = new List<ICommonMarkSaleViewModel>();
            foreach (var sale in sales)
            {
                var document = documents.FirstOrDefault(d => d.Id == sale.DocumentId);
                // A sale whose DocumentId matches no loaded document is passed null, so
                // ToViewModel receives sales that have no document as well.
                viewModels.Add(sale.ToViewModel(document));
            }

            return viewModels;
        }
    }
}
