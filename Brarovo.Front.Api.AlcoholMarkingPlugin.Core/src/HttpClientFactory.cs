/*
 * Returns a brand-new HttpClient on every call; no instance is shared between callers.
 */
using System.Net.Http;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateClient()
        {
            return new HttpClient();
        }
    }
}
