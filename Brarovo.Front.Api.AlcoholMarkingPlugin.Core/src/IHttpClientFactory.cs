/*
 * Declares a factory that hands out HttpClient instances to its callers.
 */
using System.Net.Http;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface IHttpClientFactory
    {
        HttpClient CreateClient();
    }
}
