/*
 * Wraps an EntityModifiedException, exposing only the original exception, read-only.
 */
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    public interface IEntityModifiedExceptionWrapper
    {
        EntityModifiedException  Original { get; }
    }
}
