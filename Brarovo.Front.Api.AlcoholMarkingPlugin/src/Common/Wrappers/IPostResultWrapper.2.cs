/*
 * Wraps PostResult and exposes nothing beyond the wrapped instance as Original.
 */
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IPostResultWrapper
	{
		PostResult Original { get; }
	}
}
