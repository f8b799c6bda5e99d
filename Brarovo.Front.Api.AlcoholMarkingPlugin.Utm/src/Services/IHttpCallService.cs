/*
 * Declares an internal asynchronous post that takes an object, document post type, URL and file
 * name and returns an IUtmResult.
 */
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Results.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services
{
    interface IHttpCallService
    {
        Task<IUtmResult> PostAsync<TObjectToSerialize>(TObjectToSerialize objectToSerialize, DocumentPostType postType, string url, string fileName);
    }
}
