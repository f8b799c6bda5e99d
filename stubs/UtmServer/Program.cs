// Stand-in for the EGAIS transport module (UTM) used in tests and local runs: HTTP listener, routes and start-up.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace UtmServer
{
    /// <summary>
    /// Usage: UtmServer.exe PORT [PATH/TO/UIResources.resx]. Listens on http://127.0.0.1:PORT/.
    /// The resx, when given, supplies the error texts the plug-in looks for in error replies
    /// (keys UtmExciseStampNotFoundException and VolumeBalanceErrorText).
    /// </summary>
    internal static class Program
    {
        private static readonly StampStore Store = new StampStore();
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
        private static string stampNotFoundText = "Excise stamp not found";
        private static string volumeBalanceText = "Insufficient volume balance";
        private static int chequeCount;

        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: UtmServer.exe PORT [UIResources.resx]");
                return 2;
            }
            if (args.Length > 1)
            {
                var resx = XDocument.Load(args[1]);
                string Text(string key) => resx.Root?.Elements("data")
                    .FirstOrDefault(d => (string)d.Attribute("name") == key)?.Element("value")?.Value;
                stampNotFoundText = NonEmpty(Text("UtmExciseStampNotFoundException")) ?? stampNotFoundText;
                volumeBalanceText = NonEmpty(Text("VolumeBalanceErrorText")) ?? volumeBalanceText;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"cannot listen on port {port}: {e.Message}");
                return 1;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            // Started in the background by a shell, stdin is /dev/null: that EOF is no request to stop.
            if (!StdinIsDevNull())
                new Thread(() => { try { while (Console.In.ReadLine() != null) { } } catch { } stop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();

            Console.WriteLine($"UTM stand-in listening on http://127.0.0.1:{port}/ (error texts: '{stampNotFoundText}', '{volumeBalanceText}')");
            stop.Wait();
            listener.Close();
            Console.WriteLine("UTM stand-in stopped");
            return 0;
        }

        private static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var post = request.HttpMethod == "POST";
            bool Is(string route) => post && string.Equals(path, route, StringComparison.OrdinalIgnoreCase);
            (int status, string note) outcome;
            try
            {
                if (Is("/xml") && string.Equals(request.QueryString["type"], "ChequeV4", StringComparison.OrdinalIgnoreCase))
                    outcome = HandleCheque(context);
                else if (Is("/opt/in/QueryFilter"))
                    outcome = HandleQuery(context);
                else if (Is("/_admin/stamps"))
                    outcome = HandleAdminStamps(context);
                else
                    outcome = Reply(context, 404, "text/plain", "Not found", "");
            }
            catch (ObjectDisposedException)
            {
                // Mono's HttpListener has already answered (e.g. 411 for a POST without Content-Length).
                outcome = (0, "answered by HttpListener itself");
            }
            catch (Exception e)
            {
                outcome = (500, e.Message.Split('\n')[0]);
                try { Reply(context, 500, "application/xml", UtmXml.ErrorBody("Internal error: " + e.Message), ""); } catch { }
            }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.RawUrl} -> {(outcome.status == 0 ? "-" : outcome.status.ToString())} {outcome.note}".TrimEnd());
        }

        private static (int, string) HandleCheque(HttpListenerContext context)
        {
            if (!TryReadDocument(context, out var doc, out var failure))
                return failure;
            Cheque cheque;
            try { cheque = UtmXml.ReadCheque(doc); }
            catch (FormatException e) { return Error(context, "Invalid ChequeV4: " + e.Message); }

            var stamps = string.Join(", ", cheque.Lines.Select(l => l.Stamp));
            var kind = cheque.Refund ? "return" : "sale";
            var errors = Store.ApplyCheque(cheque.Refund, cheque.Lines);
            if (errors.Count > 0)
                return Error(context, ErrorText(errors));

            // A fresh id and signature, computed from the cheque and its sequence number.
            var seq = Interlocked.Increment(ref chequeCount);
            var source = doc.ToString(SaveOptions.DisableFormatting);
            byte[] idHash, signHash;
            using (var sha = SHA256.Create())
            {
                idHash = sha.ComputeHash(Utf8.GetBytes(seq.ToString(CultureInfo.InvariantCulture) + "\n" + source));
                signHash = sha.ComputeHash(idHash.Concat(Utf8.GetBytes(source)).ToArray());
            }
            var id = new Guid(idHash.Take(16).ToArray()).ToString();
            var sign = string.Concat(signHash.Select(b => b.ToString("X2")));
            return Reply(context, 200, "application/xml", UtmXml.OkBody(id, sign), $"{kind} [{stamps}] ({cheque.Summary}) accepted as {id}");
        }

        /// <summary>
        /// Already-sold stamps first (the client's missing-stamp branch finds them by the not-found
        /// text and their barcodes), then a volume shortage (one per reply: the client reads the ml
        /// after the last space), then returns of stamps that were not sold.
        /// </summary>
        private static string ErrorText(List<ChequeError> errors)
        {
            var sold = errors.Where(e => e.Kind == ChequeErrorKind.AlreadySold).ToList();
            if (sold.Count > 0)
                return $"{stampNotFoundText}: " + string.Join("; ", sold.Select(e => $"{e.Stamp} ({e.Reason})"));
            var volume = errors.FirstOrDefault(e => e.Kind == ChequeErrorKind.VolumeBalance);
            if (volume != null)
                return $"{volumeBalanceText}: {volume.Stamp} {Math.Floor(volume.RemainingMl).ToString(CultureInfo.InvariantCulture)}";
            return string.Join("; ", errors.Select(e => $"Cannot return excise stamp {e.Stamp}: it {e.Reason}"));
        }

        private static (int, string) HandleQuery(HttpListenerContext context)
        {
            if (!TryReadDocument(context, out var doc, out var failure))
                return failure;
            List<string> stamps;
            string fsrarId;
            try { stamps = UtmXml.ReadQuery(doc, out fsrarId); }
            catch (FormatException e) { return Error(context, "Invalid QueryFilter: " + e.Message); }

            var states = stamps.Select(s => (stamp: s, state: Store.GetState(s, out var ml), ml)).ToList();
            var failed = states.Where(s => s.state != StampState.InStock).Select(s => s.stamp).ToList();
            var result = failed.Count == 0
                ? UtmXml.CheckPassed
                : "Check not passed: " + string.Join("; ", states.Select(s => $"{s.stamp} - {Describe(s.state, s.ml)}"));
            return Reply(context, 200, "application/xml", UtmXml.ReplyFilterBody(fsrarId, result, failed),
                string.Join(", ", states.Select(s => $"{s.stamp}: {Describe(s.state, s.ml)}")));
        }

        private static string Describe(StampState state, decimal? remainingMl)
        {
            switch (state)
            {
                case StampState.Unknown: return "unknown";
                case StampState.Sold: return "sold";
                default: return remainingMl is decimal ml ? $"in stock, {ml.ToString(CultureInfo.InvariantCulture)} ml left" : "in stock";
            }
        }

        /// <summary>Body: one stamp per line, optionally followed by whitespace and its volume in ml.</summary>
        private static (int, string) HandleAdminStamps(HttpListenerContext context)
        {
            var items = new List<KeyValuePair<string, decimal?>>();
            foreach (var line in Utf8.GetString(ReadBody(context.Request)).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                decimal? volume = null;
                if (fields.Length > 1)
                {
                    if (!decimal.TryParse(fields[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var ml) || ml <= 0)
                        return Reply(context, 400, "text/plain", $"bad volume in line '{line}'\n", "bad admin line");
                    volume = ml;
                }
                items.Add(new KeyValuePair<string, decimal?>(fields[0], volume));
            }
            Store.Preload(items);
            return Reply(context, 200, "text/plain", $"{items.Count} stamps in stock\n", $"{items.Count} stamps in stock");
        }

        private static bool TryReadDocument(HttpListenerContext context, out XDocument doc, out (int, string) failure)
        {
            doc = null;
            failure = default;
            var xml = ReadXmlFilePart(context.Request);
            if (xml == null)
            {
                failure = Error(context, "No multipart/form-data part named xml_file");
                return false;
            }
            try
            {
                doc = UtmXml.Parse(xml);
                return true;
            }
            catch (XmlException e)
            {
                failure = Error(context, "Malformed XML: " + e.Message);
                return false;
            }
        }

        private static string ReadXmlFilePart(HttpListenerRequest request)
        {
            var contentType = request.ContentType ?? "";
            var boundary = Regex.Match(contentType, "boundary=(?:\"([^\"]+)\"|([^;\\s]+))", RegexOptions.IgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || !boundary.Success)
                return null;
            var delimiter = "--" + (boundary.Groups[1].Success ? boundary.Groups[1].Value : boundary.Groups[2].Value);
            foreach (var part in Utf8.GetString(ReadBody(request)).Split(new[] { delimiter }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                    continue;
                var headers = part.Substring(0, split);
                if (!Regex.IsMatch(headers, "^content-disposition:[^\\r\\n]*;\\s*name=\"?xml_file\"?(?=[;\\s]|$)",
                        RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    continue;
                var content = part.Substring(split + 4);
                return content.EndsWith("\r\n", StringComparison.Ordinal) ? content.Substring(0, content.Length - 2) : content;
            }
            return null;
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static (int, string) Error(HttpListenerContext context, string text) =>
            Reply(context, 400, "application/xml", UtmXml.ErrorBody(text), text);

        private static (int, string) Reply(HttpListenerContext context, int status, string contentType, string body, string note)
        {
            var bytes = Utf8.GetBytes(body);
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return (status, note);
        }

        private static string NonEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text;

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static bool StdinIsDevNull()
        {
            try
            {
                var buffer = new byte[256];
                var length = readlink("/proc/self/fd/0", buffer, buffer.Length);
                return length > 0 && Encoding.ASCII.GetString(buffer, 0, length) == "/dev/null";
            }
            catch
            {
                return false;
            }
        }
    }
}
