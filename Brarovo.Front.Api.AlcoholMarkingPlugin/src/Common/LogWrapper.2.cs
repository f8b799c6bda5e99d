/*
 * Adapts the front API logger to the plugin's logging interface by passing each call unchanged to
 * the wrapped ILog. The plugin's code can then log through its own interface, and each overload
 * maps to the matching overload of the underlying logger.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    internal sealed class LogWrapper : ILogAlcoholMarkingPlugin
    {
        private readonly Brarovo.Front.Api.ILog log;

        /// <summary>
        /// A null logger is rejected here, so none of the forwarding methods below ever needs a
        /// null check.
        /// </summary>
        public LogWrapper(Brarovo.Front.Api.ILog log)
        {
            this.log = log ?? throw new ArgumentNullException("log");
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
        /// This params overload covers any number of arguments beyond the fixed one-, two- and
        /// three-argument forms.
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
        /// The exception is passed through as a separate argument instead of being formatted into
        /// the message, so the underlying logger gets the whole exception object.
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
