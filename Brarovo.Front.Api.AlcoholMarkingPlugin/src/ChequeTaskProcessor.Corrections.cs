/*
 * Handles correction and refund cheques for the marking plugin. Before the cheque, refund marking
 * codes get status tags rewritten for a refund, and non-refund tasks go to draught beer and common
 * mark processing. During strong alcohol processing, refunds and sales take separate paths, with
 * extra cocktail volume steps when cocktails are tracked by tech card. After the cheque, cocktail
 * work is rolled back on a fiscal error, and common and packed-beer marks are processed with the
 * result. The other cash register hooks in this file are empty.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
    /// <summary>
    /// Обработчик связанных с нашей маркировкой событий кассовой операции
    /// </summary>
    public sealed partial class ChequeTaskProcessor : IChequeTaskProcessor
    {
        /// <summary>
        /// Обработка возврата и коррекции для крепких алкогольных продуктов.
        /// </summary>
        /// <param name="correctionTask">Данные о коррекции/возврате.</param>
        /// <param name="device">ККТ, с которой пробивается чек.</param>
        /// <param name="viewManager">Менеджер форм.</param>
        /// <param name="order">Заказ.</param>
        /// <param name="config">Конфигурация плагина.</param>
        private void ProcessStrongAlcoholInCorrection(
            Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager, IOrder order,
            Config config)
        {
            // Exits before any volume check or package processing when the sales contain nothing
            // of an allowed transfer type, so no rollback data is ever produced for such cheques.
            if (HasNoAllowedChequeTransferTypeSales(correctionTask.Sales))
            {
                return;
            }

            if (correctionTask.IsRefund)
            {
                // The refund volume check runs before package processing, and the cocktail refund
                // step comes last and only under tech-card cocktails; the rollback data output is
                // discarded because the refund path has no cocktail rollback.
                EnsureEnoughVolumeForRefund(order, correctionTask.Sales, viewManager, config.IsCocktailsByTechCard);
                ProcessStrongAlcoholProductsIntoClosed(correctionTask, device, order, viewManager, out _);

                if (config.IsCocktailsByTechCard)
                {
                    ProcessCocktailsRefundBeforeCheque(correctionTask, order);
                }
            }
            else
            {
                // Sale branch: the delivery-order check runs first, before any volume is touched.
                EnsureNoStrongAlcoholInDeliveryOrder(order, config);

                if (config.IsCocktailsByTechCard)
                {
                    // Cocktail volumes not in the order are returned, stamped with the cheque date
                    // and time, before the shared-volume check runs, so that check comes after the
                    // return.
                    ReturnCocktailVolumesNotInOrder(order, GetChequeDateTime(correctionTask));
                    EnsureEnoughSharedVolumeOrOpenBottles(order, correctionTask.Sales, viewManager);
                }

                // The returned packages and rollback data are kept only so pure portions can be
                // undone if the cocktail step below fails.
                var packagesForFailureRollback = ProcessStrongAlcoholProductsIntoClosed(
                    correctionTask, device, order, viewManager, out var rollbackTaskData);

                if (config.IsCocktailsByTechCard)
                {
                    try
                    {
                        ProcessSaleCocktailsForCorrection(correctionTask, device, viewManager, order);
                    }
                    catch (Exception ex)
                    {
                        // Rollback needs both a non-empty package list and non-null rollback data;
                        // if either is missing the exception still propagates without rollback.
                        if (packagesForFailureRollback.Any() && rollbackTaskData != null)
                        {
                            RollbackPurePortionsAfterCocktailFailure(
                                correctionTask.OrderId, packagesForFailureRollback, rollbackTaskData);
                        }

                        // A cancellation is rethrown unchanged after rollback; any other exception
                        // is logged and wrapped in an OperationCanceledException with a localized
                        // message, so callers only ever see a cancellation from this step.
                        if (ex is OperationCanceledException) throw;

                        deps.Log.Value.Error(
                            $"Error in {nameof(ProcessSaleCocktailsForCorrection)}, rolling back pure portions.", ex);
                        throw new OperationCanceledException(
                            UIResources.ErrorWhileProcessingDataIntoCocktails, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Обработать данные до коррекции/возврата.
        /// </summary>
        /// <param name="correctionTask">Данные о коррекции/возврате.</param>
        /// <returns>Результат применения действия перед кассовой операцией.</returns>
        private BeforeDoChequeActionResult ProcessBeforeCorrectionOnPaymentOrderWithMarking(
            Ffd11CorrectionTask correctionTask)
        {
            // Non-refund corrections are delegated whole to the draught beer and common mark
            // processing, with no tag rewriting.
            if (!correctionTask.IsRefund)
                return ProcessDraughtBeerAndCommonMarkData(correctionTask);

            // For refunds, each sale with an FFD 1.2 marking code gets its status tags replaced in
            // place; sales without Ffd12 data or a code are left as they are.
            correctionTask.Sales.ForEach(sale =>
            {
                if (sale.Ffd12?.MarkingCode != null)
                {
                    sale.Ffd12.MarkingCode = deps.FiscalRegisterHelper.Value.ReplaceStatusTagsToRefund(sale.Ffd12.MarkingCode);
                }
            });

            // The result carries the same sales list that was changed above, not a copy.
            return new BeforeDoChequeActionResult
            {
                Sales = correctionTask.Sales
            };
        }

        #region IChequeTaskProcessor members

        /// <summary>
        /// Обработка результатов коррекции.
        /// </summary>
        /// <param name="correctionTask">Данные о коррекции/возврате.</param>
        /// <param name="result">Результат коррекции.</param>
        /// <param name="device">ККТ, с которой происходит коррекция.</param>
        /// <param name="operationService">Внутрипроцессный сервис для работы со списаниями.</param>
        /// <param name="viewManager">Менеджер форм.</param>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask, PostResult result,
            ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
            deps.Log.Value.Info(
                $"Started {nameof(AfterDoFfd11CorrectionOnPaymentOrderAction)}; " +
                $"{nameof(ChequeTask.DocumentType)} = {correctionTask.DocumentType}.");

            // Config is read once and used for every decision below.
            var config = deps.ConfigService.Value.GetConfig();

            // Mirrors the sale branch of strong alcohol processing: cocktail work is rolled back
            // only for non-refund corrections that ended in an ErrorResult, with both strong
            // alcohol and tech-card cocktails enabled.
            if (config.IsUseStrongAlcohol && config.IsCocktailsByTechCard && !correctionTask.IsRefund
                && result is ErrorResult errorResult)
            {
                RollbackCocktailsOnFiscalError(correctionTask, errorResult);
            }

            // Common marks are processed only with direct OSU document submission, while packed
            // beer marks are always processed; both receive the result, whether it is a success or
            // an error.
            if (config.IsUseDirectOsuDocumentSubmission)
                ProcessCommonMark(correctionTask, device, result);

            ProcessPackedBeerMark(correctionTask, device, result);
        }

        /// <summary>
        /// The pay-in, pay-out, report and session hooks below have empty bodies.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession,
            IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut,
            bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser,
            IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        #endregion

        #region Service classes

        /// <summary>
        /// Pairs a value of any type with a settable IsUsed flag.
        /// </summary>
        internal sealed class BeerItemsAndIsUsed<T>
        {
            public T Value { get; set; }
            public bool IsUsed { get; set; }
        }

        #endregion
    }
}
