/*
 * Wraps EntityModifiedException and exposes nothing beyond the wrapped instance as Original.
 */
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
	public interface IEntityModifiedExceptionWrapper
	{
		EntityModifiedException Original { get; }
	}
}
