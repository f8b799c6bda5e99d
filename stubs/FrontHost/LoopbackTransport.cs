// The host program stand-in (FrontHost): external-operation calls between terminals' processes over loopback HTTP.
using System;
using System.IO;
using System.Net;
using System.Threading;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Host;

namespace FrontHost
{
    /// <summary>
    /// A secondary terminal's transport: POSTs each call envelope to the main terminal's FrontHost
    /// on 127.0.0.1:port and returns the answer envelope; no other terminal is reachable.
    /// </summary>
    internal sealed class LoopbackTransport : IExternalOperationTransport
    {
        private readonly int port;
        private readonly Guid mainTerminalId;

        public LoopbackTransport(int port, Guid mainTerminalId) => (this.port, this.mainTerminalId) = (port, mainTerminalId);

        public byte[] Send(ITerminal terminal, byte[] call)
        {
            if (terminal.Id != mainTerminalId)
                throw new IOException($"Terminal {terminal.Name} is not served here (only the main terminal is).");
            using (var client = new WebClient { Proxy = null })
                return client.UploadData($"http://127.0.0.1:{port}/", call);
        }

        /// <summary>The main terminal's side: serves each POSTed envelope with ServeExternalCall.</summary>
        public static HttpListener Serve(TerminalHost host, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(host, context));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(TerminalHost host, HttpListenerContext context)
        {
            try
            {
                var call = new MemoryStream();
                context.Request.InputStream.CopyTo(call);
                var answer = host.ServeExternalCall(call.ToArray());
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                host.Log.Error("FrontHost: an external call from another terminal failed.", ex);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
