/*
 * Implements IHttpClientFactory by constructing a brand-new HttpClient on every CreateClient call,
 * with no pooling or shared handler.
 */
using System.Net.Http;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
	public class HttpClientFactory : IHttpClientFactory
	{
		public HttpClient CreateClient() => new HttpClient();
	}
}
