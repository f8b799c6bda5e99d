/*
 * Logging contract with Info, Warn and Error levels; each level offers a plain message and format
 * overloads for one, two, three or any number of arguments, and only Error also accepts an
 * exception.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core
{
    public interface ILogAlcoholMarkingPlugin
    {
        void Info(string message);

        void InfoFormat(string format, object arg);

        void InfoFormat(string format, object arg0, object arg1);

        void InfoFormat(string format, object arg0, object arg1, object arg2);

        /// <summary>
        /// The params overload handles any argument count that the fixed-arity overloads do not
        /// match, at the cost of allocating an array.
        /// </summary>
        void InfoFormat(string format, params object[] args);

        void Warn(string message);

        void WarnFormat(string format, object arg);

        void WarnFormat(string format, object arg0, object arg1);

        void WarnFormat(string format, object arg0, object arg1, object arg2);

        void WarnFormat(string format, params object[] args);

        void Error(string message);

        void Error(string message, Exception exception);

        void ErrorFormat(string format, object arg);

        void ErrorFormat(string format, object arg0, object arg1);

        void ErrorFormat(string format, object arg0, object arg1, object arg2);

        void ErrorFormat(string format, params object[] args);
    }
}
