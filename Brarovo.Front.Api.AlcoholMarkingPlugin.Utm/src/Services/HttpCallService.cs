/*
 * Posts a UTM document as a multipart file and turns the reply into an IUtmResult. A 404 gives an
 * exception result holding only a localized message. A 200 is deserialized into the result type
 * that matches the post type. Any other status is read as an exception result, and for cheques it
 * gets the stamps that the error text names. InvalidOperationException and HttpRequestException
 * are logged and rethrown wrapped with the configured UTM address; other exceptions are logged and
 * rethrown as they are.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Models;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services
{
    public sealed class HttpCallService : IUtmHttpCallService
    {
        #region Fields

        private readonly IHttpCallServiceDependencies deps;
        /// <summary>
        /// When set, each call wraps this handler in a new HttpClient instead of using the factory
        /// client. The public constructor leaves it null.
        /// </summary>
        private readonly HttpMessageHandler _testHandler;

        #endregion

        public HttpCallService(IHttpCallServiceDependencies deps)
        {
            this.deps = deps;
            _testHandler = null;
        }

        internal HttpCallService(IHttpCallServiceDependencies deps, HttpMessageHandler testHandler)
        {
            this.deps = deps;
            this._testHandler = testHandler;
        }

        #region Public methods

        public async Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize,
            DocumentPostType postType, string url, string fileName)
        {
            try
            {
                var client = _testHandler != null ? new HttpClient(_testHandler) : deps.HttpClientFactory.Value.CreateClient();

                var body = string.Empty;
                // The test is on the generic type argument, not the runtime type, so a UtmDocument
                // passed as object, or any other type, is posted with an empty body.
                if (typeof(TObjectToSerialize) == typeof(UtmDocument))
                {
                    body = deps.XmlConverter.Value.Serialize(
                        objectToSerialize,
                        deps.XmlConverter.Value.GetUtmXmlNamespaces(postType));
                }

                deps.Log.Value.Info("Utm - Serialized xml: " + body);

                // The body is sent as a file part named xml_file with the caller's file name and
                // an application/xml UTF-8 content type.
                var multipartFormContent = new MultipartFormDataContent
                {
                    {
                        new StringContent(body, Encoding.UTF8, "application/xml"),
                        "xml_file",
                        fileName
                    }
                };

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, url) { Content = multipartFormContent };
                var response = await client.SendAsync(requestMessage);
                // The reply is read in full before the status is checked, so error replies are
                // logged too.
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using (var reader = new System.IO.StreamReader(stream))
                {
                    var responseContent = await reader.ReadToEndAsync().ConfigureAwait(false);

                    deps.Log.Value.Info($"Utm - Received status {response.StatusCode} with response: {responseContent}");
                    // A 404 body is never deserialized.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        deps.Log.Value.Error($"{url} not found, response status code: {response.StatusCode}");
                        return new UtmExceptionResult
                        {
                            Error = UIResources.UtmFunctionNotFound
                        };
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        switch (postType)
                        {
                            case DocumentPostType.Cheque:
                                return deps.XmlConverter.Value.Deserialize<UtmOkResult>(responseContent);
                            case DocumentPostType.ExciseStampAvailability:
                                return deps.XmlConverter.Value.Deserialize<UtmQueryFilterResult>(responseContent);
                            // An unsupported post type falls into the general catch below, which
                            // logs it and rethrows it unchanged.
                            default:
                                throw new ArgumentOutOfRangeException(nameof(postType), postType, null);
                        }
                    }

                    // Any status other than 200 or 404 is parsed as an error reply. Stamps are
                    // added only when the posted cheque has a catering list, so stamp-check errors
                    // come back as parsed.
                    var postExceptionResult = deps.XmlConverter.Value.Deserialize<UtmExceptionResult>(responseContent);
                    if (!(objectToSerialize is UtmDocument utmDocument)) return postExceptionResult;
                    if (utmDocument.Document?.Cheque?.Content?.Caterings == null) return postExceptionResult;
                    // Known error texts are checked first, and the volume-balance text only when
                    // none of them appears. In both branches a catering counts as named when its
                    // barcode occurs anywhere in the response.
                    if (ContainsMessage(responseContent))
                    {
                        var barcodes = utmDocument.Document.Cheque.Content.Caterings
                            .Where(catering => responseContent.Contains(catering.Barcode)).Select(x => x.Barcode);
                        postExceptionResult.MissingExciseStamps.AddRange(barcodes);
                    }
                    else if (IsVolumeBalanceError(responseContent, out var volume))
                    {
                        var barcodes = utmDocument.Document.Cheque.Content.Caterings
                            .Where(catering => responseContent.Contains(catering.Barcode)).Select(x => x.Barcode);
                        foreach (var barcode in barcodes)
                        {
                            // Every matched stamp gets the same volume. A barcode listed twice
                            // is stored once.
                            postExceptionResult.VolumeCorrectionStamps[barcode] = volume;
                        }
                    }

                    return postExceptionResult;
                }
            }
            catch (InvalidOperationException ex)
            {
                throw HandleException(ex);
            }
            catch (HttpRequestException ex)
            {
                throw HandleException(ex);
            }
            catch (Exception ex)
            {
                // All three catches log through HandleException, but only the first two kinds of
                // exception are wrapped.
                throw HandleException(ex);
            }
        }

        #endregion

        #region Auxiliary methods

        /// <summary>
        /// True when the body contains any one of three localized error texts, found by plain
        /// substring search anywhere in the body.
        /// </summary>
        private bool ContainsMessage(string content)
        {
            return content.Contains(UIResources.UtmExciseStampNotFoundException) ||
                content.Contains(UIResources.UtmMeasuresCarriedOutException) ||
                content.Contains(UIResources.UtmExciseStampIllegalPattern);
        }

        /// <summary>
        /// Reads the UTM address from configuration, logs it with the exception, then returns what
        /// to throw. InvalidOperationException and HttpRequestException become a new
        /// InvalidOperationException whose message is formatted with that address and which keeps
        /// the original as its inner exception. Anything else is returned unchanged.
        /// </summary>
        private Exception HandleException(Exception ex)
        {
            var url = deps.Config.Value.GetConfig().UtmAddress;
            deps.Log.Value.Error($"Utm - Exception in sending UTM document. Address - {url}", ex);
            return ex is InvalidOperationException || ex is HttpRequestException
                ? new InvalidOperationException(string.Format(UIResources.InvalidUtmAddress, url), ex)
                : ex;
        }

        /// <summary>
        /// Gives false and volume 0 unless the localized balance text appears. Otherwise it takes
        /// the text from the last space onward, trims trailing dots, turns dots into commas, cuts
        /// at the first '&lt;', parses with the current culture and divides by 1000. Example: a
        /// body ending " 750&lt;/error&gt;&lt;/A&gt;" gives " 750", so the volume is 0.75. Text
        /// that does not parse throws FormatException, which the general catch in PostAsync logs
        /// and rethrows.
        /// </summary>
        internal bool IsVolumeBalanceError(string content, out decimal volume)
        {
            volume = 0;
            if (!content.Contains(UIResources.VolumeBalanceErrorText)) return false;
            var index = content.LastIndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
            var message = content.Substring(index).TrimEnd('.').Replace('.', ',').Split('<')[0];
            volume = decimal.Parse(message) / 1000;
            return true;
        }

        #endregion

    }
}
