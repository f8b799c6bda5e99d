// Stand-in for the Chestny Znak marking service (true API), used in tests and local runs.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ChestnyZnakServer
{
    /// <summary>
    /// Serves the marking-service calls of part 006 on http://127.0.0.1:{port}/ until stdin ends
    /// or Ctrl+C is pressed. Usage: ChestnyZnakServer.exe {port}
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: ChestnyZnakServer.exe <port>");
                return 2;
            }

            var service = new MarkingService();
            var listener = new HttpListener();
            // The stub answers plain HTTP and only on the loopback address, whereas the real
            // service is reached over HTTPS.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine($"Cannot listen on port {port}: {e.Message}");
                return 1;
            }

            Console.WriteLine($"Chestny Znak stand-in listening on http://127.0.0.1:{port}/ (stops on stdin EOF or Ctrl+C).");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }

                stop.Set();
            }) { IsBackground = true }.Start();

            var serving = Task.Run(() => ServeAsync(listener, service));
            stop.Wait();

            listener.Stop();
            listener.Close();
            serving.Wait(TimeSpan.FromSeconds(5));
            Console.WriteLine("Chestny Znak stand-in stopped.");
            return 0;
        }

        private static async Task ServeAsync(HttpListener listener, MarkingService service)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return; // the listener was stopped
                }

                _ = Task.Run(() => service.Handle(context));
            }
        }
    }
}
