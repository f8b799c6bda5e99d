/*
 * Adapts an ILog to ILogAlcoholMarkingPlugin by forwarding every Info, Warn and Error call,
 * including each format overload, unchanged to the wrapped logger.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal sealed class LogWrapper : ILogAlcoholMarkingPlugin
    {
        private readonly ILog log;

        public LogWrapper(ILog log)
        {
            // Null is rejected once at construction, so every forwarding method can use log
            // without its own check.
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Info(string message)
        {
            log.Info(message);
        }

        public void InfoFormat(string format, object arg)
        {
            log.InfoFormat(format, arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            log.InfoFormat(format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            log.InfoFormat(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// The params overload passes the whole argument array to ILog as it is; the one-, two- and
        /// three-argument overloads forward to overloads of the same arity.
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
            log.InfoFormat(format, args);
        }

        public void Warn(string message)
        {
            log.Warn(message);
        }

        public void WarnFormat(string format, object arg)
        {
            log.WarnFormat(format, arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            log.WarnFormat(format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            log.WarnFormat(format, arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }

        public void Error(string message)
        {
            log.Error(message);
        }

        /// <summary>
        /// The exception is handed to ILog as its own argument instead of being merged into the
        /// message text.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            log.Error(message, exception);
        }

        public void ErrorFormat(string format, object arg)
        {
            log.ErrorFormat(format, arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            log.ErrorFormat(format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            log.ErrorFormat(format, arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            log.ErrorFormat(format, args);
        }
    }
}
