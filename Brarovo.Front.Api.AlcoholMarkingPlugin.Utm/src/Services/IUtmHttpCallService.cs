/*
 * Declares the same generic PostAsync in a public interface and an internal one. Each takes an
 * object to serialize, its post type, a target URL and a file name, and yields an IUtmResult.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services
{
    public interface IUtmHttpCallService
    {
        Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize,
            DocumentPostType postType,
            string url,
            string fileName);
    }

    internal interface IHttpCallService
    {
        Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize,
            DocumentPostType postType,
            string url,
            string fileName);
    }
}
