/*
 * Provides the terminal's marking-related settings and operations. Each public method is a UI
 * action tagged with a SettingsAndOperationsEnum value and takes the IViewManager it uses for
 * popups. Two actions open windows for sales info and withdrawal documents; their view models get
 * an initial data snapshot plus callbacks that reload data, reread the common exchange error and
 * start background exchange work. Withdrawal takes the user through a reason, a product group and
 * a scanning loop, then queues one document with the codes serialized to JSON. The other two
 * actions store the INN and the signing certificate in the local config, and every action catches
 * all exceptions, logs them and shows the message in an error popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations
{
    /// <summary>
    /// Each public method marked with SettingOrOperation is one action carrying its
    /// SettingsAndOperationsEnum entry; the terminal used by the config updates comes from the base
    /// class.
    /// </summary>
    public sealed class MarkSettingsAndOperations : BaseSettingsAndOperations
    {
        /// <summary>
        /// Every dependency is reached through .Value at the moment of use, not in the constructor.
        /// </summary>
        private readonly IMarkSettingsAndOperationsDependencies deps;

        /// <summary>
        /// Base dependencies are handed to the base class; the plugin-specific ones are kept in
        /// deps.
        /// </summary>
        public MarkSettingsAndOperations(IBaseSettingsAndOperationsDependencies baseDeps, IMarkSettingsAndOperationsDependencies deps)
            : base(baseDeps)
        {
            this.deps = deps;
        }

        [SettingOrOperation(SettingsAndOperationsEnum.ShowCommonMarkSalesInfo)]
        public void ShowCommonMarkSalesInfo(IViewManager viewManager)
        {
            try
            {
                // The first snapshot is built here, and the same method is passed to the view
                // model as its reload callback, so the initial view and later refreshes use one
                // mapping.
                IReadOnlyCollection<ICommonMarkSaleViewModel> models = GetCommonMarkSaleViewModels();

                // The error text is read once here for display and again through the lambda below
                // whenever the window asks for it; both reads use the Osu document type.
                string commonErrorText = deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Osu);
                CommonMarkSalesInfoViewModel viewModel = new CommonMarkSalesInfoViewModel(
                    models,
                    GetCommonMarkSaleViewModels,
                    commonErrorText,
                    () => deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Osu),
                    () => Task.Run(() =>
                    {
                        try
                        {
                            deps.ChestnyZnakExchangeManager.Value.CreateOsuDocuments();
                            deps.ChestnyZnakExchangeManager.Value.CheckOsuDocumentsState(null);
                        }
                        catch (Exception ex)
                        {
                            deps.Log.Value.Error("Exception in CreateOsuDocumentAndCheckState()", ex);
                        }
                    }));
                // Show is the last step, so a failure in any earlier step is caught below and the
                // window is not opened.
                deps.WindowsShower.Value.Show(viewModel);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowCommonMarkSalesInfo button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.Withdrawal)]
        public void Withdrawal(IViewManager viewManager)
        {
            try
            {
                IReadOnlyCollection<WithdrawalReasonInfo> withdrawalReasonInfos = WithdrawalReasonInfo.GetWithdrawalReasonInfos();
                // The chooser returns null when cancelled; otherwise the first reason is
                // preselected.
                WithdrawalReasonInfo withdrawalReasonInfo = viewManager.ShowChooserPopup(UIResources.SelectWithdrawalReason, withdrawalReasonInfos.ToList(), i => i.UserName, withdrawalReasonInfos.First(), ButtonWidth.Double);
                if (withdrawalReasonInfo == null)
                {
                    deps.Log.Value.Info("Withdrawal: finished without changes (cancelled by user or nothing selected).");
                    return;
                }
                IReadOnlyCollection<ProductGroupInfo> productGroupInfos = ProductGroupInfo.GetProductGroupInfos();

                // For the Furs reason the ShoesAndSlippers group is removed, so it cannot be
                // chosen, and the preselected first entry comes from the filtered list.
                if (withdrawalReasonInfo.Value == WithdrawalReason.Furs)
                {
                    productGroupInfos = productGroupInfos.Where(pg => pg.Value != ProductGroup.ShoesAndSlippers).ToList();
                }

                ProductGroupInfo productGroupInfo = viewManager.ShowChooserPopup(UIResources.SelectProductGroup, productGroupInfos.ToList(), i => i.UserName, productGroupInfos.First(), ButtonWidth.Double);
                if (productGroupInfo == null)
                {
                    deps.Log.Value.Info("Withdrawal: finished without changes (cancelled by user or nothing selected).");
                    return;
                }
                // Accepted codes are kept in scan order, and the prompt shows codes.Count so the
                // user sees how many have already been accepted.
                List<string> codes = new List<string>();
                // The loop ends with break only when an empty or whitespace entry is submitted;
                // invalid or duplicate codes restart it without being added.
                while (true)
                {
                    IInputDialogResult inputResult = viewManager.ShowExtendedKeyboardDialog(
                        string.Format(UIResources.ScanMarkAlreadeScannedFormat, codes.Count),
                        "",
                        true,
                        int.MaxValue,
                        false,
                        false,
                        false,
                        true,
                        UIResources.Finish);
                    // A null result means the dialog was dismissed. If the user declines the
                    // cancel confirmation, scanning resumes with the codes kept; if the user
                    // accepts it, the method returns without creating a document.
                    if (inputResult == null)
                    {
                        if (!viewManager.ShowOkCancelPopup(UIResources.Confirmation, UIResources.ConfirmationCancelOperation))
                        {
                            continue;
                        }
                        deps.Log.Value.Info("Withdrawal: finished without changes (cancelled by user or nothing selected).");
                        return;
                    }
                    // Typed text and scanned barcodes both yield a string. Any other result type
                    // throws, and the outer catch turns that into a logged error and popup that
                    // ends the whole operation.
                    string code = inputResult switch
                    {
                        StringInputDialogResult strInput => strInput.Result,
                        BarcodeInputDialogResult barcodeInput => barcodeInput.Barcode,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    // For empty input FirstOrDefault gives char 0, and for null input the ?. gives
                    // null, so neither matches 29 and both end the loop at the whitespace check.
                    // When the first character has code 29, only that character is dropped; if it
                    // was the only character, the remainder is empty and scanning finishes.
                    int? firstCodeSymbol = code?.FirstOrDefault();
                    if (firstCodeSymbol == 29)
                    {
                        code = code.Substring(1);
                    }

                    if (string.IsNullOrWhiteSpace(code))
                    {
                        break;
                    }
                    try
                    {
                        // This call serves only as validation and its returned identification code
                        // is discarded. A BarcodeException rejects this scan and shows its
                        // message, while any other exception aborts the operation through the
                        // outer catch.
                        deps.BarcodeHelper.Value.GetIdentificationCodeFromMarkCode(code);
                    }
                    catch (BarcodeException ex)
                    {
                        deps.Log.Value.Info($"Withdrawal: the scanned mark code is rejected: {ex.Message}");
                        viewManager.ShowErrorPopup(ex.Message);
                        continue;
                    }
                    // The duplicate check runs after validation and on the stripped code, so the
                    // same mark scanned with and without the leading character counts as a
                    // duplicate.
                    if (IsDuplicateCode(codes, code))
                    {
                        deps.Log.Value.Info("Withdrawal: the scanned mark code is already scanned.");
                        viewManager.ShowOkPopup(UIResources.Warning, UIResources.CodeAlreadyScanned);
                        continue;
                    }
                    codes.Add(code);
                }
                // Finishing the loop with no accepted codes queues nothing.
                if (!codes.Any())
                {
                    deps.Log.Value.Info("Withdrawal: rejected: no valid mark codes scanned.");
                    viewManager.ShowErrorPopup(UIResources.ValidCodesNotScanned);
                    return;
                }
                // The confirmation shows the reason, the group and the count; for example, three
                // accepted scans give a count of 3.
                if (!viewManager.ShowOkCancelPopup(UIResources.Confirmation, string.Format(UIResources.WithdrawalConfirmation, withdrawalReasonInfo.UserName, productGroupInfo.UserName, codes.Count)))
                {
                    deps.Log.Value.Info("Withdrawal: finished without changes (cancelled by user or nothing selected).");
                    return;
                }
                // The document gets the local current time, and the codes are passed as one JSON
                // string of the list rather than as the list itself.
                deps.CommonMarkOperations.Value.CreateWithdrawalDocument(DateTime.Now, withdrawalReasonInfo.Value, productGroupInfo.Value, JsonConverter.SerializeToString(codes));
                deps.Log.Value.Info($"New Withdrawal document added to processing queue: Reason - [{withdrawalReasonInfo.UserName}], " +
                                     $"ProductGroups - [{productGroupInfo.UserName}], Markcodes - [{codes.Count}]");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.WithdrawalSuccessfullFormat);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while Withdrawal button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }
        [SettingOrOperation(SettingsAndOperationsEnum.SetChestnyZnakInnCommonMark)]
        public void SetChestnyZnakInnCommonMark(IViewManager viewManager)
        {
            try
            {
                string currentInn = deps.ConfigService.Value.GetConfig().InnCommonMark;
                // The current INN is the keyboard's starting text. A null result means cancel; any
                // other string, including an empty one, is stored as entered.
                string inputResult = viewManager.ShowKeyboard(UIResources.EnterInn, currentInn);
                if (inputResult == null)
                {
                    deps.Log.Value.Info("SetChestnyZnakInnCommonMark: finished without changes (cancelled by user or nothing selected).");
                    return;
                }
                // The lambda edits the config object that UpdateConfig passes in and changes only
                // InnCommonMark.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal),
                    actual => { actual.InnCommonMark = inputResult; });
                deps.Log.Value.Info($"InnCommonMark changed from [{currentInn}] to [{inputResult}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.InnChanged);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetChestnyZnakInnCommonMark button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }
        [SettingOrOperation(SettingsAndOperationsEnum.SetCertificateNameCommonMark)]
        public void SetCertificateNameCommonMark(IViewManager viewManager)
        {
            try
            {
                // This check comes before reading the config or the certificate store, so a
                // non-main terminal sees only the warning.
                if (!deps.PluginOperations.Value.GetHostTerminalSettings().IsMainTerminal)
                {
                    deps.Log.Value.Info("SetCertificateNameCommonMark: rejected: the certificate can be set only on the main terminal.");
                    viewManager.ShowOkPopup(UIResources.Warning, UIResources.SetCertificateOnlyOnMainTerminal);
                    return;
                }
                var config = deps.ConfigService.Value.GetConfig();
                string? currentCertificateNameCommonMark = config.CertificateNameCommonMark;
                DateTime? currentCertificateCommonMarkExpiration = config.CertificateCommonMarkExpiration;

                // An empty certificate list ends the action with an error popup instead of opening
                // an empty chooser.
                List<Certificate> certificates = Signer.GetSignerCertificates();
                if (!certificates.Any())
                {
                    deps.Log.Value.Info("SetCertificateNameCommonMark: rejected: no certificates found in the certificate storage.");
                    viewManager.ShowErrorPopup(UIResources.CertificatesForConfigNotFound);
                    return;
                }
                // Each label shows the name, a line break, the owner followed by "; " when the
                // owner is not blank, then the validity text and the expiration date formatted
                // with dd.MM.yyy.
                Certificate inputResult = viewManager.ShowChooserPopup(
                    UIResources.EnterCertificate,
                    certificates,
                    i => $"{i.Name}{Environment.NewLine}{(string.IsNullOrWhiteSpace(i.FullNameOwner) ? string.Empty : $"{i.FullNameOwner}; ")}{UIResources.ValidOn} {i.ExpirationDate:dd.MM.yyy}",
                    certificates.FirstOrDefault(c => c.FullSubjectName == currentCertificateNameCommonMark && (currentCertificateCommonMarkExpiration == null || c.ExpirationDate == currentCertificateCommonMarkExpiration)),
                    ButtonWidth.Single);
                if (inputResult == null)
                {
                    deps.Log.Value.Info("SetCertificateNameCommonMark: finished without changes (cancelled by user or nothing selected).");
                    return;
                }
                // The subject name and expiration date are saved together, so among several
                // certificates with the same subject, the preselection above finds the one chosen
                // here.
                deps.ConfigService.Value.UpdateConfig((terminal.Id, terminal.IsMainTerminal), actual =>
                {
                    actual.CertificateNameCommonMark = inputResult.FullSubjectName;
                    actual.CertificateCommonMarkExpiration = inputResult.ExpirationDate;
                });
                // Only the subject name change is logged; the expiration date is stored but not
                // written to the log.
                deps.Log.Value.Info($"CertificateNameCommonMark changed from [{currentCertificateNameCommonMark}] to [{inputResult.FullSubjectName}].");
                viewManager.ShowOkPopup(UIResources.Message, UIResources.CertificateChanged);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while SetCertificateNameCommonMark button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }

        [SettingOrOperation(SettingsAndOperationsEnum.ShowWithdrawalDocuments)]
        public void ShowWithdrawalDocuments(IViewManager viewManager)
        {
            try
            {
                // The refresh lambda captures this list and reassigns it on each reload.
                List<IChestnyZnakWithdrawalDocumentEntityItem> documents = deps.CommonMarkOperations.Value.GetAllWithdrawalDocuments();
                string commonErrorText = deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Withdrawal);
                DocumentsInfoViewModel viewModel = new DocumentsInfoViewModel(
                    documents.Select(d => d.ToViewModel()).ToList<IDocumentViewModel>(),
                    () =>
                    {
                        documents = deps.CommonMarkOperations.Value.GetAllWithdrawalDocuments();
                        return documents.Select(d => d.ToViewModel()).ToList<IDocumentViewModel>();
                    },
                    commonErrorText,
                    () => deps.ChestnyZnakExchangeManager.Value.GetCommonError(DocumentType.Withdrawal),
                    x => Task.Run(() =>
                    {
                        try
                        {
                            deps.ChestnyZnakExchangeManager.Value.SendSelectedDocuments(x);
                        }
                        catch (Exception ex)
                        {
                            deps.Log.Value.Error("Exception in SendSelectedDocuments()", ex);
                        }
                    }),
                    null,
                    null,
                    null,
                    false,
                    deps.ConfigService.Value);
                deps.WindowsShower.Value.Show(viewModel);
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error($"Error while ShowWithdrawalDocuments button: {ex.ExceptionMessages()}");
                viewManager.ShowErrorPopup(ex.Message);
            }
        }
        /// <summary>
        /// Builds one view model per sale, in the order GetCommonMarkSales returns them; documents
        /// and sales are each loaded once per call.
        /// </summary>
        internal IReadOnlyCollection<ICommonMarkSaleViewModel> GetCommonMarkSaleViewModels()
        {
            List<IChestnyZnakOsuDocumentEntityItem> documents = deps.CommonMarkOperations.Value.GetAllOsuDocuments();
            List<ICommonMarkSaleEntityItem> sales = deps.CommonMarkOperations.Value.GetCommonMarkSales();
            List<ICommonMarkSaleViewModel> models = new List<ICommonMarkSaleViewModel>();
            foreach (ICommonMarkSaleEntityItem sale in sales)
            {
                // Each sale is matched to an Osu document by DocumentId; with no match,
                // ToViewModel receives a null document.
                IChestnyZnakOsuDocumentEntityItem? document = documents.FirstOrDefault(d => d.Id == sale.DocumentId);
                var product = deps.PluginOperations.Value.TryGetProductById(sale.ProductId);
                // A product that TryGetProductById does not find shows as
                // UIResources.DishNotFound, so the sale is still listed.
                string commonMarkSaleProductName = product?.Name ?? UIResources.DishNotFound;
                models.Add(sale.ToViewModel(document, commonMarkSaleProductName));
            }
            return models;
        }
        /// <summary>
        /// IsDuplicateCode.
        /// user must not be able to scan duplicate mark codes
        /// </summary>
        internal static bool IsDuplicateCode(IReadOnlyCollection<string> codes, string code)
        {
            // Contains uses default string equality, so the match is exact and case-sensitive, and
            // each check scans the whole collection.
            return codes.Contains(code);
        }
    }
}
