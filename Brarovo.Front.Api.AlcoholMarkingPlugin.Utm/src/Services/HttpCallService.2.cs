/*
 * Sends a UTM request as a multipart XML file and turns the HTTP reply into an IUtmResult.
 * PostAsync serializes the request, logs it and the raw reply, then maps the status: 404 gives a
 * localized error, 200 gives a type chosen by the post type, and any other status gives
 * UtmExceptionResult, enriched with cheque barcodes found in the reply text. Thrown errors are
 * logged with the configured UTM address, and connection-type ones are rewrapped. The logger and
 * config are resolved from the container on first use.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services
{
	internal sealed class HttpCallService
	{
		private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
		private readonly Lazy<IConfigService> config = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());

		public async Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize, DocumentPostType postType, string url, string fileName)
		{
			try
			{
				//Содержимое ответа.
				string responseContent;

				var http = new HttpClient();
				var serializedObject = string.Empty;

				// Only a UtmDocument is serialized, with namespaces chosen by postType; for any
				// other type an empty xml_file part is sent.
				if (typeof(TObjectToSerialize) == typeof(UtmDocument))
					serializedObject = XmlConverter.Serialize(objectToSerialize, XmlConverter.GetUtmXmlNamespaces(postType));

				log.Value.Info("Utm - Serialized xml: " + serializedObject);

				var content = new MultipartFormDataContent
				{
					{ new StringContent(serializedObject, Encoding.UTF8, "application/xml"), "xml_file", fileName }
				};

				var request = new HttpRequestMessage(HttpMethod.Post, url) {Content = content};

				var response = await http.SendAsync(request);
				using (var sr = new StreamReader(await response.Content.ReadAsStreamAsync().ConfigureAwait(false)))
				{
					responseContent = await sr.ReadToEndAsync().ConfigureAwait(false);

					log.Value.Info($"Utm - Received status {response.StatusCode} with response: {responseContent}");

					if (response.StatusCode == HttpStatusCode.NotFound)
					{
						log.Value.Error($"{url} not found, response status code: {response.StatusCode}");

						return new UtmExceptionResult
						{
							Error = UIResources.UtmFunctionNotFound
						};
					}

					// On 200 the reply shape depends on what was posted: a cheque yields url, sign
					// and ver, while a stamp query yields a Documents envelope.
					if (response.StatusCode == HttpStatusCode.OK)
						switch (postType)
						{
							case DocumentPostType.Cheque:
								return XmlConverter.Deserialize<UtmOkResult>(responseContent);
							case DocumentPostType.ExciseStampAvailability:
								return XmlConverter.Deserialize<UtmQueryFilterResult>(responseContent);
							default:
								throw new ArgumentOutOfRangeException(nameof(postType), postType, null);
						}

					// Any other status is read as an error result, and it gets barcode details
					// only when the request was a UtmDocument.
					var exceptionResult = XmlConverter.Deserialize<UtmExceptionResult>(responseContent);

					if (!(objectToSerialize is UtmDocument utmDocument))
						return exceptionResult;

					// A cheque barcode counts as missing if its text occurs anywhere in the reply;
					// with stamps X and Y, a reply naming only X adds only X.
					if (ContainsMessage(responseContent))
						exceptionResult.MissingExciseStamps.AddRange(utmDocument.Document.Cheque.Content.Caterings.Where(catering =>
							responseContent.Contains(catering.Barcode)).Select(x => x.Barcode));

					else if (IsVolumeBalanceError(responseContent, out var volume))
					{
						foreach (var barcode in utmDocument.Document.Cheque.Content.Caterings.Where(catering =>
							responseContent.Contains(catering.Barcode)).Select(x => x.Barcode))
						{
							// A barcode that occurs twice in the cheque is stored once.
							exceptionResult.VolumeCorrectionStamps[barcode] = volume;
						}
					}

					return exceptionResult;
				}
			}
			catch (InvalidOperationException invalidOperationEx)
			{
				throw HandleException(invalidOperationEx);
			}
			catch (HttpRequestException httpRequestEx)
			{
				throw HandleException(httpRequestEx);
			}
			catch (Exception e)
			{
				throw HandleException(e);
			}
		}

		/// <summary>
		/// True when the reply holds any of three localized excise stamp error texts.
		/// </summary>
		private bool ContainsMessage(string content) =>
			content.Contains(UIResources.UtmExciseStampNotFoundException)
			|| content.Contains(UIResources.UtmMeasuresCarriedOutException)
			|| content.Contains(UIResources.UtmExciseStampIllegalPattern);

		/// <summary>
		/// Logs ex with the configured address. InvalidOperationException and HttpRequestException
		/// come back wrapped in an InvalidOperationException with an address message, and anything
		/// else comes back unchanged for rethrow.
		/// </summary>
		private Exception HandleException(Exception ex)
		{
			var utmAddress = config.Value.GetConfig().UtmAddress;
			log.Value.Error("Utm - Exception in sending UTM document. Address - " + utmAddress, ex);
			if (ex is InvalidOperationException || ex is HttpRequestException)
				return new InvalidOperationException(string.Format(UIResources.InvalidUtmAddress, utmAddress), ex);
			else
				return ex;
		}

		/// <summary>
		/// Returns false, with volume 0, unless the volume balance text is present. Otherwise it
		/// takes the text from the last space, trims trailing dots, turns dots into commas, cuts at
		/// '&lt;' and divides by 1000: " 1500&lt;/error&gt;" gives 1.5.
		/// </summary>
		private bool IsVolumeBalanceError(string content, out decimal volume)
		{
			volume = default;
			if (!content.Contains(UIResources.VolumeBalanceErrorText))
				return false;
			var substringIndex = content.LastIndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
			var substringStart = content.Substring(substringIndex).TrimEnd('.').Replace('.',',').Split('<')[0];
			volume = decimal.Parse(substringStart) / 1000;
			return true;
		}
	}
}
