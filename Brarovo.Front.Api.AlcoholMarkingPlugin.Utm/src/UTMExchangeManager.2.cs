/*
 * Builds UTM request documents from plugin data and sends them through a new HttpCallService on
 * each call. SendUtmDocument turns cheque data and products into a ChequeV4 envelope and posts it
 * asynchronously. CheckExciseStampsAvailability wraps stamps in a QueryFilter envelope, waits on
 * the post, and reduces the reply to an ok result or an error result listing the stamps named in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm
{
	public sealed class UtmExchangeManager : IUtmExchangeManager
	{
		/// <summary>
		/// Written to the header Type element: SaleType unless refund is true.
		/// </summary>
		private const string SaleType = "Продажа";
		private const string RefundType = "Возврат";
		/// <summary>
		/// Paths joined to the configured UTM address, each paired with the file name of its
		/// multipart part.
		/// </summary>
		private const string ChequeAddress = "xml?type=ChequeV4";
		private const string ChequeFileName = "Cheque.xml";
		private const string QueryFilterAddress = "opt/in/QueryFilter";
		private const string QueryFilterFileName = "QueryFilter.xml";
		/// <summary>
		/// Only this exact reply result maps to UtmOkResult; any other value, or a missing reply
		/// filter, becomes an error.
		/// </summary>
		private const string CheckPassedPostResult = "Проверка пройдена";

		private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
		private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

		/// <summary>
		/// Each product becomes one Catering, in the given order. The result is UtmOkResult on 200,
		/// or UtmExceptionResult otherwise.
		/// </summary>
		public async Task<IUtmResult> SendUtmDocument(ChequeTaskData chequeTaskData, bool refund, params StrongAlcoholProduct[] strongAlcoholProducts)
		{
			var utmDocument = GetUtmChequeDocument(strongAlcoholProducts, refund, chequeTaskData);

			var httpCallService = new HttpCallService();
			// Trailing slashes are trimmed before joining with one '/', so "base/" and "base" both
			// give "base/xml?type=ChequeV4".
			return await httpCallService.PostAsync(
					utmDocument,
					DocumentPostType.Cheque,
					string.Join("/", configService.Value.GetConfig().UtmAddress.TrimEnd('/'), ChequeAddress),
					ChequeFileName)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Each post runs on the thread pool and is waited on synchronously, so the awaits inside
		/// PostAsync do not resume on the caller's synchronization context.
		/// </summary>
		public IUtmResult CheckExciseStampsAvailability(params string[] exciseStamps)
		{
			//Отправляем запрос.
			var fsRarId = configService.Value.GetConfig().FsrarId;
			var filterDocument = GetExciseStampsAvailabilityDocument(fsRarId, exciseStamps);
			var httpCallService = new HttpCallService();

			//Получаем результат.
			Task.Run(
				() => httpCallService.PostAsync(
					filterDocument,
					DocumentPostType.ExciseStampAvailability,
					string.Join("/", configService.Value.GetConfig().UtmAddress.TrimEnd('/'), QueryFilterAddress),
					QueryFilterFileName)).Wait();

			//Обрабатываем результат.
			var result = Task.Run(
					() => httpCallService.PostAsync(
						filterDocument,
						DocumentPostType.ExciseStampAvailability,
						string.Join("/", configService.Value.GetConfig().UtmAddress.TrimEnd('/'), QueryFilterAddress),
						QueryFilterFileName))
				.ConfigureAwait(false)
				.GetAwaiter()
				.GetResult();

			if (result is UtmExceptionResult exceptionResult)
				return exceptionResult;

			if (result is UtmQueryFilterResult replyFilterResult)
			{
				// Document or ReplyFilter may be absent, which leads to the error branch with a
				// null Error.
				var replyFilter = replyFilterResult.Document?.ReplyFilter;
				// A failed check copies the reply's stamps into MissingExciseStamps, or an empty
				// list when there is no reply filter.
				return replyFilter?.Result == CheckPassedPostResult ? (IUtmResult)new UtmOkResult() : new UtmExceptionResult {
					Error = replyFilter?.Result,
					MissingExciseStamps = replyFilter == null ? new List<string>() : replyFilter.ExciseStamps
				};
			}

			// Reached only when PostAsync returns neither result type.
			throw new OperationCanceledException(UIResources.CannotPopupForBottlingNoConnectionWithUtm);
		}

		/// <summary>
		/// Header fields come straight from chequeTaskData, and Owner carries the configured FSRAR
		/// id. Any failure is logged and rethrown unchanged.
		/// </summary>
		private UtmDocument GetUtmChequeDocument(IEnumerable<StrongAlcoholProduct> strongAlcoholProducts, bool refund,
			ChequeTaskData chequeTaskData)
		{
			try
			{
				// Date uses the sortable "s" format, yyyy-MM-ddTHH:mm:ss, with no fraction or
				// zone, as the header requires.
				var utmDocument = new UtmDocument
				{
					Document = new Document {
						Cheque = new ChequeV4 {
							Header = new ChequeV4Header {
								Date = chequeTaskData.ChequeDateTime.ToString("s"),
								Kassa = chequeTaskData.DeviceNumber,
								Shift = chequeTaskData.SessionNumber,
								Number = chequeTaskData.ChequeNumber,
								Type = !refund ? SaleType : RefundType
							},
							Content = new ChequeV4Content {
								Caterings = new List<Catering>()
							},
							Identity = chequeTaskData.OrderNumber
						}
					},
					Owner = new Owner { FsrarId = configService.Value.GetConfig().FsrarId }
				};

				log.Value.Info($"Forming xml document " +
				               $"Number: {utmDocument.Document.Cheque.Header.Number}, " +
				               $"Date: {utmDocument.Document.Cheque.Header.Date}, " +
				               $"Kassa: {utmDocument.Document.Cheque.Header.Kassa}, " +
				               $"Shift: {utmDocument.Document.Cheque.Header.Shift}, " +
				               $"Type: {utmDocument.Document.Cheque.Header.Type}");

				foreach (var strongAlcoholProduct in strongAlcoholProducts)
				{
					// A missing Sum or Volume becomes 0, and Math.Abs turns a volume of -0.5 into
					// 0.5 before the decimal cast.
					var catering = new Catering {
						Barcode = strongAlcoholProduct.ExciseStamp,
						Ean = strongAlcoholProduct.Ean,
						Price = strongAlcoholProduct.Sum.GetValueOrDefault(),
						Volume = (decimal)Math.Abs(strongAlcoholProduct.Volume.GetValueOrDefault())
					};

					utmDocument.Document.Cheque.Content.Caterings.Add(catering);

					log.Value.Info($"Catering " +
					               $"Barcode: {catering.Barcode}, " +
					               $"Ean: {catering.Ean}, " +
					               $"Price: {catering.Price}, " +
					               $"Volume: {catering.Volume}");
				}

				return utmDocument;
			}
			catch (Exception ex)
			{
				log.Value.Error("Utm - Exception in forming UTM document.", ex);
				throw;
			}
		}

		/// <summary>
		/// Only Owner and QueryFilter are set, so Cheque and ReplyFilter are left out of the XML
		/// and the stamps are copied into a new list.
		/// </summary>
		private UtmDocument GetExciseStampsAvailabilityDocument(string fsRarId, IReadOnlyList<string> exciseStamps)
		{
			return new UtmDocument {
				Owner = new Owner {
					FsrarId = fsRarId
				},
				Document = new Document
				{
					QueryFilter = new QueryFilter()
					{
						ExciseStamp = exciseStamps.ToList()
					}
				}
			};
		}
	}
}
