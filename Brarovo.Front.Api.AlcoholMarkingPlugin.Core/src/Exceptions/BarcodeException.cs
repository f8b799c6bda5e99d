/*
 * Exception type for barcode errors, created with or without a message.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class BarcodeException : Exception
    {
        public BarcodeException()
        {
        }

        public BarcodeException(string message) : base(message)
        {
        }
    }
}
