/*
 * Sealed exception with an optional message, signalling that a requested discount could not be
 * found.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class DiscountNotFoundException : Exception
    {
        public DiscountNotFoundException()
        {
        }

        public DiscountNotFoundException(string message) : base(message)
        {
        }
    }
}
