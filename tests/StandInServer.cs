using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// Runs one of the stand-in servers of stubs/ (built with this project) under Mono on a free
    /// loopback port; closing its standard input stops it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process;

        /// <summary>The repository root, four folders above tests/bin/CONFIGURATION/net48.</summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "..", "..", "..", ".."));

        public StandInServer(string name, string extraArgument = null)
        {
            var configuration = new DirectoryInfo(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location)).Parent.Name;
            var exe = Path.Combine(Root, "stubs", name, "bin", configuration, "net48", name + ".exe");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} {extraArgument}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Both servers print one line once they listen (or exit when they cannot).
            var firstLine = process.StandardOutput.ReadLine();
            if (firstLine == null || !firstLine.Contains("listening"))
                throw new InvalidOperationException($"{name} did not start: {firstLine}");
            // The rest is read (and dropped) so that the server never waits on a full pipe.
            process.StandardOutput.ReadToEndAsync();
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}/";

        public string Post(string path, string body = "")
        {
            using (var client = new WebClient())
                return client.UploadString(Url + path, body);
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(5000))
                process.Kill();
            process.Dispose();
        }
    }
}
