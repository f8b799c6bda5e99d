// Part of the host stand-in (Brarovo.Front.Api): the log the host gives plug-ins (PluginContext.Log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brarovo.Front.Api.Host
{
    /// <summary>
    /// Keeps every line (Lines) and, when given a file, appends each line to it too.
    /// </summary>
    public sealed class HostLog : ILog
    {
        private readonly List<string> lines = new List<string>();
        private readonly string filePath;

        public HostLog(string filePath = null) => this.filePath = filePath;

        public IReadOnlyList<string> Lines
        {
            get { lock (lines) return lines.ToList(); }
        }

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Error(message + " " + exception);
        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}";
            lock (lines)
            {
                lines.Add(line);
                if (filePath != null)
                    File.AppendAllText(filePath, line + Environment.NewLine);
            }
        }
    }
}
