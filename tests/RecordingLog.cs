/*
 * Records the plug-in's log in memory: every level writes one line prefixed with INFO, WARN or
 * ERROR into a concurrent queue. The format overloads only run string.Format before handing over,
 * so tests search Lines for plain text.
 */
using System;
using System.Collections.Concurrent;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Keeps every line the plug-in logs, so tests can look at what happened.
    /// </summary>
    public sealed class RecordingLog : ILogAlcoholMarkingPlugin
    {
        /// <summary>
        /// A concurrent queue because the plug-in logs from its start task and timers while a test
        /// reads the lines on its own thread.
        /// </summary>
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public void Info(string message) => Lines.Enqueue("INFO " + message);
        public void InfoFormat(string format, object arg) => Info(string.Format(format, arg));
        public void InfoFormat(string format, object arg0, object arg1) => Info(string.Format(format, arg0, arg1));
        public void InfoFormat(string format, object arg0, object arg1, object arg2) => Info(string.Format(format, arg0, arg1, arg2));
        /// <summary>
        /// A format whose placeholders outnumber the arguments throws FormatException here, inside
        /// this class.
        /// </summary>
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Lines.Enqueue("WARN " + message);
        public void WarnFormat(string format, object arg) => Warn(string.Format(format, arg));
        public void WarnFormat(string format, object arg0, object arg1) => Warn(string.Format(format, arg0, arg1));
        public void WarnFormat(string format, object arg0, object arg1, object arg2) => Warn(string.Format(format, arg0, arg1, arg2));
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message) => Lines.Enqueue("ERROR " + message);
        /// <summary>
        /// The exception is appended through its ToString, so its message and stack trace land on
        /// the same line as the message.
        /// </summary>
        public void Error(string message, Exception exception) => Error(message + " " + exception);
        public void ErrorFormat(string format, object arg) => Error(string.Format(format, arg));
        public void ErrorFormat(string format, object arg0, object arg1) => Error(string.Format(format, arg0, arg1));
        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => Error(string.Format(format, arg0, arg1, arg2));
        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));
    }
}
