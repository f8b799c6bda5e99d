/*
 * Exception for failures in getting nomenclature; it can be created empty, with a message, or with
 * a message and the inner exception behind it.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public sealed class NomenclatureGettingException : Exception
    {
        public NomenclatureGettingException()
        {
        }

        public NomenclatureGettingException(string message) : base(message)
        {
        }

        public NomenclatureGettingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
