/*
 * Builds the two kinds of UTM document and sends them through the HTTP call service. A cheque is
 * built from the task data and products, posted asynchronously, and its result is returned
 * untouched. A stamp check is posted synchronously, and its query-filter reply becomes either an
 * empty ok result or an exception result that lists the stamps the reply names. The FSRAR_ID and
 * UTM address are read from configuration on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm
{
    public sealed class UtmExchangeManager : IUtmExchangeManager
    {
        #region Fields

        private readonly IUtmExchangeManagerDependencies deps;
        /// <summary>
        /// Header Type for a sale; RefundType below replaces it when the refund flag is set.
        /// </summary>
        private const string SaleType = "Продажа";
        private const string RefundType = "Возврат";
        /// <summary>
        /// Relative paths and file names joined to the configured UTM address for the two requests.
        /// </summary>
        private const string ChequeAddress = "xml?type=ChequeV4";
        private const string ChequeFileName = "Cheque.xml";
        private const string QueryFilterAddress = "opt/in/QueryFilter";
        private const string QueryFilterFileName = "QueryFilter.xml";
        /// <summary>
        /// The exact reply result that counts as passed. Any other text, or a missing reply filter,
        /// is a failure.
        /// </summary>
        private const string CheckPassedPostResult = "Проверка пройдена";

        #endregion


        public UtmExchangeManager(IUtmExchangeManagerDependencies deps)
        {
            this.deps = deps;
        }

        #region Public methods

        /// <summary>
        /// Trailing slashes are stripped from the address before joining, so an address with or
        /// without a final '/' gets exactly one separator before the path. Errors from building or
        /// posting reach the caller.
        /// </summary>
        public async Task<IUtmResult> SendUtmDocument(ChequeTaskData chequeTaskData, bool refund,
            params StrongAlcoholProduct[] strongAlcoholProducts)
        {
            var utmDocument = GetUtmChequeDocument(strongAlcoholProducts, refund, chequeTaskData);
            return await deps.HttpCallService.Value
                .PostAsync(utmDocument,
                    DocumentPostType.Cheque,
                    string.Join("/", deps.ConfigService.Value.GetConfig().UtmAddress.TrimEnd('/'), ChequeAddress),
                    ChequeFileName)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks until the post completes. Running it through Task.Run keeps its awaits off the
        /// caller's synchronization context. On failure, Error is the reply text and
        /// MissingExciseStamps is the reply's stamp list, or an empty list when there is no
        /// ReplyFilter. Exception results from the post, such as a 404, are returned as they are.
        /// Any other result type raises OperationCanceledException.
        /// </summary>
        public IUtmResult CheckExciseStampsAvailability(params string[] exciseStamps)
        {
            var fsRarId = deps.ConfigService.Value.GetConfig().FsrarId;
            var utmDocument = GetExciseStampsAvailabilityDocument(fsRarId, exciseStamps);

            var result = Task.Run(() => deps.HttpCallService.Value.PostAsync(utmDocument,
                DocumentPostType.ExciseStampAvailability,
                string.Join("/", deps.ConfigService.Value.GetConfig().UtmAddress.TrimEnd('/'), QueryFilterAddress),
                QueryFilterFileName)).ConfigureAwait(false).GetAwaiter().GetResult();

            if (result is UtmQueryFilterResult okResult)
            {
                var replyFilter = okResult.Document?.ReplyFilter;
                return replyFilter?.Result == CheckPassedPostResult
                    ? (IUtmResult)new UtmOkResult()
                    : new UtmExceptionResult
                    {
                        Error = replyFilter?.Result,
                        MissingExciseStamps = replyFilter == null
                            ? new List<string>()
                            : replyFilter.ExciseStamps
                    };
            }

            if (result is UtmExceptionResult exceptionResult)
            {
                return exceptionResult;
            }

            throw new OperationCanceledException(UIResources.CannotPopupForBottlingNoConnectionWithUtm);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Builds a cheque with one Catering per product and no Bottle. The date uses the "s"
        /// pattern yyyy-MM-ddTHH:mm:ss. Any exception is logged and rethrown with its stack intact.
        /// </summary>
        internal UtmDocument GetUtmChequeDocument(IEnumerable<StrongAlcoholProduct> strongAlcoholProducts, bool refund,
            ChequeTaskData chequeTaskData)
        {
            try
            {
                var utmDocument = new UtmDocument
                {
                    Document = new Document
                    {
                        Cheque = new ChequeV4
                        {
                            Header = new ChequeV4Header
                            {
                                Date = chequeTaskData.ChequeDateTime.ToString("s"),
                                Kassa = chequeTaskData.DeviceNumber,
                                Shift = chequeTaskData.SessionNumber,
                                Number = chequeTaskData.ChequeNumber,
                                Type = !refund ? SaleType : RefundType
                            },
                            Content = new ChequeV4Content
                            {
                                Caterings = new List<Catering>()
                            },
                            Identity = chequeTaskData.OrderNumber
                        }
                    },
                    Owner = new Owner
                    {
                        FsrarId = deps.ConfigService.Value.GetConfig().FsrarId
                    }
                };
                deps.Log.Value.Info(
                    $"Forming xml document Number: {utmDocument.Document.Cheque.Header.Number}, Date: {utmDocument.Document.Cheque.Header.Date}, Kassa: {utmDocument.Document.Cheque.Header.Kassa}, Shift: {utmDocument.Document.Cheque.Header.Shift}, Type: {utmDocument.Document.Cheque.Header.Type}");

                foreach (var strongAlcoholProduct in strongAlcoholProducts)
                {
                    // A missing Sum gives price 0 and a missing Volume gives 0. Volume is stored
                    // as its absolute value, so -0.5 is sent as 0.5.
                    var catering = new Catering
                    {
                        Barcode = strongAlcoholProduct.ExciseStamp,
                        Ean = strongAlcoholProduct.Ean,
                        Price = strongAlcoholProduct.Sum.GetValueOrDefault(),
                        Volume = (decimal)Math.Abs(strongAlcoholProduct.Volume.GetValueOrDefault())
                    };
                    utmDocument.Document.Cheque.Content.Caterings.Add(catering);
                    deps.Log.Value.Info(
                        $"Catering Barcode: {catering.Barcode}, Ean: {catering.Ean}, Price: {catering.Price}, Volume: {catering.Volume}");
                }

                return utmDocument;
            }
            catch (Exception ex)
            {
                deps.Log.Value.Error("Utm - Exception in forming UTM document.", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets only Owner and QueryFilter, with the stamps copied in order into a new list. A null
        /// stamp list makes ToList throw ArgumentNullException.
        /// </summary>
        internal UtmDocument GetExciseStampsAvailabilityDocument(string fsRarId,
            IReadOnlyList<string> exciseStamps) =>
            new UtmDocument
            {
                Owner = new Owner
                {
                    FsrarId = fsRarId
                },
                Document = new Document
                {
                    QueryFilter = new QueryFilter
                    {
                        ExciseStamp = exciseStamps.ToList()
                    }
                }
            };

        #endregion
    }
}
