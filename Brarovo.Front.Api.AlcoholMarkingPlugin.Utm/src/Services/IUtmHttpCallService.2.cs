/*
 * Declares a public interface with the same asynchronous PostAsync signature as IHttpCallService,
 * returning an IUtmResult for the posted object.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services
{
    public interface IUtmHttpCallService
    {
        Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize, DocumentPostType postType, string url, string fileName);
    }
}
