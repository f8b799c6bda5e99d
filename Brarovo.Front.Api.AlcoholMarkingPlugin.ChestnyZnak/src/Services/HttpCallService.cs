/*
 * Sends GET and POST requests to the ChestnyZnak API and turns the replies into typed results or
 * exceptions. Each call builds a fresh HttpClient carrying the bearer token held by the
 * authorization service, resolves the URL against the configured V3 or V4 base address, and sends
 * through SendAsync, which rewraps network and timeout failures. ProcessResponse then checks the
 * status: 401 drops the cached token and throws, statuses the server judged without rejecting the
 * token mark it accepted, and 200/201/202 bodies are deserialized. Any other status becomes a
 * CallerException. One lastResponses store, shared by every call on the instance, decides whether
 * a response is logged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    internal sealed class HttpCallService : IHttpCallService
    {
        internal const string AuthorizationUrlPrefix = "auth/";
        /// <summary>
        /// Size handed to the lastResponses store.
        /// </summary>
        private const int MaxRememberedRequests = 1000;

        private readonly IServiceFactory serviceFactory;
        private readonly IHttpCallServiceDependencies deps;
        /// <summary>
        /// Null from the public constructor; when the internal constructor sets it, every
        /// HttpClient is built on this handler, so responses can be faked.
        /// </summary>
        private readonly HttpMessageHandler _testHandler;
        /// <summary>
        /// Keyed by the request text, such as "GET &lt;url&gt;". LogResponse only writes when
        /// IsChanged reports a new summary for that key; error paths also record status codes here,
        /// and SendAsync calls Forget on failure.
        /// </summary>
        private readonly LastLoggedValues lastResponses = new LastLoggedValues(MaxRememberedRequests);

        public HttpCallService(IServiceFactory serviceFactory, IHttpCallServiceDependencies deps)
        {
            this.serviceFactory = serviceFactory;
            this.deps = deps;
            _testHandler = null;
        }

        internal HttpCallService(IServiceFactory serviceFactory, IHttpCallServiceDependencies deps, HttpMessageHandler testHandler)
        {
            this.serviceFactory = serviceFactory;
            this.deps = deps;
            _testHandler = testHandler;
        }

        /// <summary>
        /// Whether the call counts as an authorization request is judged from the raw url, not the
        /// resolved one. logContent only changes what gets logged, never the result.
        /// </summary>
        public async Task<TResult> GetAsync<TResult>(string url, BaseAddress baseAddress, string inn, CertificateConfigModel certificate, bool logContent = true)
        {
            using (var client = GetHttpClient(inn, certificate))
            {
                var requestUrl = GetUrl(url, baseAddress);
                var request = $"GET {requestUrl}";
                var response = await SendAsync(request, () => client.GetAsync(requestUrl)).ConfigureAwait(false);
                if (response == null)
                    throw new CallerException($"{nameof(GetAsync)}<{typeof(TResult).Name}> returned null.", new Exception($"ChestnyZnak {request}."));
                return await ProcessResponse<TResult>(response, request, IsAuthorizationRequest(url), inn, certificate, logContent).ConfigureAwait(false);
            }
        }

        public async Task<TResult> PostAsync<TResult, TObjectToSerialize>(TObjectToSerialize objectToSerialize, string url, BaseAddress baseAddress, string inn, CertificateConfigModel certificate, bool logContent = true)
        {
            using (var client = GetHttpClient(inn, certificate))
            {
                // The body is serialized before the URL is resolved, so a bad baseAddress still
                // throws only after serialization.
                var stringContent = JsonConverter.SerializeToStringContent(objectToSerialize);
                var requestUrl = GetUrl(url, baseAddress);
                var request = $"POST {requestUrl}";
                var response = await SendAsync(request, () => client.PostAsync(requestUrl, stringContent)).ConfigureAwait(false);
                if (response == null)
                    throw new CallerException($"{nameof(PostAsync)}<{typeof(TResult).Name}, {typeof(TObjectToSerialize).Name}> returned null.", new Exception($"ChestnyZnak {request}."));
                return await ProcessResponse<TResult>(response, request, IsAuthorizationRequest(url), inn, certificate, logContent).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Keeps the original message on top and adds an inner exception naming the request. Forget
        /// is called before rethrowing on both the network-failure path and the cancellation (often
        /// timeout) path.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(string request, Func<Task<HttpResponseMessage>> send)
        {
            try
            {
                return await send().ConfigureAwait(false);
            }
            catch (HttpRequestException requestException)
            {
                lastResponses.Forget(request);
                throw new HttpRequestException(requestException.Message, new HttpRequestException($"ChestnyZnak {request} failed.", requestException));
            }
            catch (TaskCanceledException cancellationException)
            {
                lastResponses.Forget(request);
                throw new TaskCanceledException(cancellationException.Message, new TaskCanceledException($"ChestnyZnak {request} is cancelled (timeout?).", cancellationException));
            }
        }

        /// <summary>
        /// Order matters: the 401 check runs first and always throws, so a rejected token is never
        /// marked accepted. For example, a 404 on a non-auth call marks the token accepted and
        /// then, not being 200/201/202, ends in a CallerException.
        /// </summary>
        internal async Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage, string request, bool isAuthorizationRequest, string inn, CertificateConfigModel certificate, bool logContent)
        {
            if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                lastResponses.IsChanged(request, ((int)responseMessage.StatusCode).ToString());
                ThrowIfUnauthorized(responseMessage.StatusCode, inn, certificate);
            }

            // токен точно валиден если мы сюда дошли
            if (!isAuthorizationRequest && IsTokenAccepted(responseMessage.StatusCode))
                serviceFactory.AuthorizationService.MarkTokenAccepted(inn, certificate);

            // The body is read as bytes and decoded as UTF-8, so bytesCount in error messages is
            // the raw length, which can differ from the character count.
            var responseContent = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var content = Encoding.UTF8.GetString(responseContent);
            if (IsHttpStatusOk(responseMessage.StatusCode))
            {
                LogResponse(request, responseMessage.StatusCode, content, logContent);
                return DeserializeContent<TResult>(content);
            }

            // Only error statuses reach this point; they are recorded but not logged here, since
            // the thrown exception carries the details.
            lastResponses.IsChanged(request, ((int)responseMessage.StatusCode).ToString());

            var innerException = new Exception($"ChestnyZnak {request}.");
            CallerException exception;
            // Tries to pull error_message from the body. If the body is not JSON of that shape,
            // the deserializer's own message is reported instead; either way the full content is
            // included.
            try
            {
                var responseResult = DeserializeContent<HttpCallExceptionResult>(content);
                exception = new CallerException(
                    $"Response message for {typeof(TResult).Name}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {content}, bytesCount = {responseContent.Length}, errorMessage = {responseResult.ErrorMessage}",
                    innerException);
            }
            catch (Exception ex)
            {
                exception = new CallerException(
                    $"Response message for {typeof(TResult).Name}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {content}, bytesCount = {responseContent.Length}, exceptionMessage = {ex.Message}. Error while deserialize response content.",
                    innerException);
            }

            throw exception;
        }

        private void LogResponse(string request, HttpStatusCode statusCode, string content, bool logContent)
        {
            // настолько стандартные ответы, что кажется что логирование всего этого бессмысленно
            var brief = $"{(int)statusCode} {statusCode}";
            // Summary is the brief alone, or, when content is logged, the brief plus length and
            // hash, e.g. "200 OK: 42:<hash>" for a 42-character body, so a changed body counts as
            // a change.
            if (!lastResponses.IsChanged(request, logContent ? $"{brief}: {content.Length}:{content.GetHashCode()}" : brief))
                return;

            deps.Log.Value.Info(logContent
                ? $"ChestnyZnak {request}: [{brief}] {content}"
                : $"ChestnyZnak {request}: [{brief}] (content is not logged).");
        }

        private static bool IsTokenAccepted(HttpStatusCode statusCode)
        {
            // True for 2xx and for 4xx other than 401 and 403. Examples: 404 gives true, 403 gives
            // false, 500 gives false.
            var acceptedWithoutAuthorization = statusCode >= (HttpStatusCode)400 && statusCode < (HttpStatusCode)500 ||
                                               statusCode >= (HttpStatusCode)200 && statusCode < (HttpStatusCode)300;
            return acceptedWithoutAuthorization &&
                   statusCode != HttpStatusCode.Unauthorized &&
                   statusCode != HttpStatusCode.Forbidden;
        }

        private static bool IsAuthorizationRequest(string url)
        {
            // Leading slashes are trimmed and case is ignored, so "/Auth/key" and "auth/key" both
            // count.
            return url.TrimStart('/').StartsWith(AuthorizationUrlPrefix, StringComparison.OrdinalIgnoreCase);
        }

        private string GetUrl(string url, BaseAddress baseAddress)
        {
            var config = deps.ConfigService.Value.GetConfig();
            string baseAddressUrl;
            switch (baseAddress)
            {
                case BaseAddress.V3:
                    baseAddressUrl = config.ChestnyZnakAddressV3;
                    break;
                case BaseAddress.V4:
                    baseAddressUrl = config.ChestnyZnakAddressV4;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(baseAddress), baseAddress, null);
            }

            // Leading slashes on url are trimmed so the join adds just one separator: base "b" and
            // url "/doc/list" give "b/doc/list".
            return string.Join("/", baseAddressUrl, url.TrimStart('/'));
        }

        private HttpClient GetHttpClient(string inn, CertificateConfigModel certificateName)
        {
            // A new client is made for each call and disposed by the caller's using block.
            var httpClient = _testHandler != null ? new HttpClient(_testHandler) : new HttpClient();
            // The Authorization header is set only when the token is non-empty; otherwise the
            // request goes without one.
            if (!string.IsNullOrEmpty(serviceFactory.AuthorizationService.GetAuthenticationToken(inn, certificateName)?.Token))
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", serviceFactory.AuthorizationService.GetAuthenticationToken(inn, certificateName).Token);
            return httpClient;
        }

        private void ThrowIfUnauthorized(HttpStatusCode statusCode, string inn, CertificateConfigModel certificate)
        {
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                // The cached token is dropped before throwing, so the next GetHttpClient asks the
                // authorization service again.
                serviceFactory.AuthorizationService.DropTokenCache(inn, certificate);
                throw new UnauthorizedException($"Invalid token! HttpStatusCode = {statusCode}.");
            }
        }
        private bool IsHttpStatusOk(HttpStatusCode code)
        {
            // Only these three statuses are treated as success; 204 and other 2xx codes take the
            // error path.
            return code == HttpStatusCode.OK || code == HttpStatusCode.Accepted || code == HttpStatusCode.Created;
        }

        private static T DeserializeContent<T>(string content)
        {
            // Если получили ответ в формате GUID, то парсим его в объекте CreateDocumentResult (ChesnyZnak Api 4.3 Возвращает Guid)
            if (typeof(T) == typeof(CreateDocumentResult))
            {
                // The body is expected to be a bare GUID; if parsing fails, Id is left as the
                // default Guid and no exception is raised.
                Guid.TryParse(content, out var guid);
                return (T)(object)(new CreateDocumentResult { Id = guid});
            }
            return JsonConverter.DeserializeFromString<T>(content);
        }
    }
}
