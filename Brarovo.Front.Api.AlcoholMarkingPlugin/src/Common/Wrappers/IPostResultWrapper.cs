/*
 * Wraps a PostResult and exposes only the original instance, read-only.
 */
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IPostResultWrapper
    {
        PostResult Original { get; }
    }
}
