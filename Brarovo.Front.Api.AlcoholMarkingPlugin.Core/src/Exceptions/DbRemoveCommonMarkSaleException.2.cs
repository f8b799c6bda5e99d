/*
 * Message-only exception; unlike the other exceptions here it is not sealed, so it can be
 * subclassed.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions
{
    public class DbRemoveCommonMarkSaleException : Exception
    {
        public DbRemoveCommonMarkSaleException(string message) : base(message)
        {
        }
    }
}
