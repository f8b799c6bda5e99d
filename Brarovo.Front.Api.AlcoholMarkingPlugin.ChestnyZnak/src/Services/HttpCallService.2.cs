/*
 * Sends GET and POST requests to the marking service and turns the responses into typed results or
 * exceptions. Each call builds a fresh HttpClient that carries the cached bearer token for the inn
 * and certificate, resolves the target from the configured V3 or V4 base address and hands the
 * response to ProcessResponse. A 401 drops that pair's cached tokens through AuthorizationService
 * and throws UnauthorizedException. Bodies with 200, 201 or 202 are deserialized, and any other
 * status throws CallerException with the raw body. The config and log services are resolved from
 * the container on first use.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    internal sealed class HttpCallService : IHttpCallService
    {
        private readonly IServiceFactory serviceFactory;

        private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        public HttpCallService(IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }

        public async Task<TResult> GetAsync<TResult>(string url, BaseAddress baseAddress, string inn,
            CertificateConfigModel certificate, bool logContent = true)
        {
            // A new client is created for every request with the current token and is disposed
            // when the call returns.
            using (var client = GetHttpClient(inn, certificate))
            {
                var urlGet = GetUrl(url, baseAddress);
                log.Value.Info("ChestnyZnak GET URL: " + urlGet);
                var response = await client.GetAsync(urlGet).ConfigureAwait(false);
                if (response == null)
                    throw new CallerException($"{nameof(GetAsync)}<{nameof(TResult)}> returned null. With url: {url}");
                return await ProcessResponse<TResult>(response, inn, certificate, logContent).ConfigureAwait(false);
            }
        }

        public async Task<TResult> PostAsync<TResult, TObjectToSerialize>(TObjectToSerialize objectToSerialize,
            string url,
            BaseAddress baseAddress, string inn, CertificateConfigModel certificate, bool logContent = true)
        {
            using (var client = GetHttpClient(inn, certificate))
            {
                // The request body itself is not logged; logContent only controls logging of the
                // response text.
                var content = JsonConverter.SerializeToStringContent(objectToSerialize);
                var urlPost = GetUrl(url, baseAddress);
                log.Value.Info("ChestnyZnak POST URL: " + urlPost);
                var response = await client.PostAsync(urlPost, content).ConfigureAwait(false);
                if (response == null)
                    throw new CallerException($"{nameof(PostAsync)}<{nameof(TResult)}, {nameof(TObjectToSerialize)}> returned null. With url: {url}");
                return await ProcessResponse<TResult>(response, inn, certificate, logContent).ConfigureAwait(false);
            }
        }

        private async Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage, string inn, CertificateConfigModel certificate, bool logContent)
        {
            // The 401 check runs before the body is read, so the token cache is dropped and the
            // caller gets UnauthorizedException whatever the body holds.
            ThrowIfUnauthorized(responseMessage.StatusCode, inn, certificate);
            var responseBytes = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            if (IsHttpStatusOk(responseMessage.StatusCode))
            {
                return DeserializeBytes<TResult>(responseBytes, logContent);
            }
            // For any other failing status the body is parsed as an error_message object, and
            // DeserializeBytes logs it. If that parse throws, the catch builds the exception from
            // the parse error instead. Either way a CallerException carrying the status, reason,
            // raw text and byte count is thrown.
            CallerException httpCallException;
            try
            {
                var httpCallExceptionResult = DeserializeBytes<HttpCallExceptionResult>(responseBytes, true);
                httpCallException =
                    new CallerException(
                        $"Response message for {nameof(TResult)}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {Encoding.UTF8.GetString(responseBytes)}, bytesCount = {responseBytes.Length}, errorMessage = {httpCallExceptionResult.ErrorMessage}");
            }
            catch (Exception exception)
            {
                httpCallException =
                    new CallerException(
                        $"Response message for {nameof(TResult)}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {Encoding.UTF8.GetString(responseBytes)}, bytesCount = {responseBytes.Length}, exceptionMessage = {exception.Message}. Error while deserialize response content.");
            }
            throw httpCallException;
        }

        /// <summary>
        /// Picks the base address by enum and joins it to the relative path with one slash, after
        /// trimming leading slashes from the path. Example: base B and url /auth/key give
        /// B/auth/key. Any value other than V3 or V4 throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetUrl(string url, BaseAddress baseAddress)
        {
            var config = configService.Value.GetConfig();
            var baseUrl =
                (baseAddress == BaseAddress.V3)
                ? config.ChestnyZnakAddressV3
                : baseAddress == BaseAddress.V4
                ? config.ChestnyZnakAddressV4
                : throw new ArgumentOutOfRangeException(nameof(baseAddress), baseAddress, null);
            return string.Join("/", new[] { baseUrl, url.TrimStart('/') });
        }

        private HttpClient GetHttpClient(string inn, CertificateConfigModel certificateName)
        {
            var client = new HttpClient();
            // No header is set when no token is cached for the pair, as on the auth/key request of
            // a first LogIn.
            if (!string.IsNullOrEmpty(this.serviceFactory.AuthorizationService.GetAuthenticationToken(inn, certificateName)?.Token))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
                    this.serviceFactory.AuthorizationService.GetAuthenticationToken(inn, certificateName).Token);
            }
            return client;
        }

        private void ThrowIfUnauthorized(HttpStatusCode statusCode, string inn, CertificateConfigModel certificate)
        {
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                serviceFactory.AuthorizationService.DropTokenCache(inn, certificate);
                throw new UnauthorizedException($@"Invalid token! HttpStatusCode = {statusCode}.");
            }
        }

        /// <summary>
        /// Only these three codes count as success. Other 2xx codes, such as 204, go down the error
        /// path.
        /// </summary>
        private bool IsHttpStatusOk(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decodes the body as UTF-8 and logs the text only when logContent is true.
        /// </summary>
        private T DeserializeBytes<T>(byte[] bytes, bool logContent)
        {
            var responseString = Encoding.UTF8.GetString(bytes);
            if (logContent)
            {
                log.Value.Info("ChestnyZnak request result: " + responseString);
            }
            // CreateDocumentResult is not read as JSON. The whole body text is parsed as a GUID,
            // and a failed parse leaves Id as Guid.Empty instead of throwing.
            if (typeof(T) == typeof(CreateDocumentResult))
            {
                Guid.TryParse(responseString, out Guid res);
                return (T)(object)new CreateDocumentResult { Id = res };
            }
            return JsonConverter.DeserializeFromString<T>(responseString);
        }
    }
}
