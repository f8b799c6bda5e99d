/*
 * Exception with a required message; unlike the other exception types shown, it is not sealed.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

public class DbRemoveCommonMarkSaleException : Exception
{
    public DbRemoveCommonMarkSaleException(string message) : base(message) { }
}
