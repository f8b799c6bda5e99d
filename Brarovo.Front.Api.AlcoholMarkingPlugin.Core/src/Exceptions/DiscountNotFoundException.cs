/*
 * Exception type for a discount that is not found, created with or without a message.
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
