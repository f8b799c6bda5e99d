// Stand-in for the Chestny Znak marking service (true API), used in tests and local runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChestnyZnakServer
{
    /// <summary>
    /// The calls part 006 makes, matched on the end of the path so that any base address prefix
    /// (such as /api/v3/true-api) works: GET .../auth/key, POST .../auth/simpleSignIn,
    /// POST .../lk/documents/create?pg=, GET .../doc/{id}/info?pg=&amp;body=true. Also
    /// POST /_admin/expire-tokens, which forgets every token issued so far.
    /// </summary>
    internal sealed class MarkingService
    {
        private static readonly Regex DocumentInfoPath = new Regex(@"/doc/([^/]+)/info$");
        private static readonly string[] DocumentTypes = { "CONNECT_TAP", "LK_GTIN_RECEIPT", "LK_RECEIPT" };
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly ConcurrentDictionary<Guid, string> challenges = new ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Tokens here are random strings kept only in memory with no lifetime of their own: one
        /// lasts until POST /_admin/expire-tokens or a restart, unlike the real service, whose
        /// tokens expire after a fixed time.
        /// </summary>
        private readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentDictionary<Guid, StoredDocument> documents = new ConcurrentDictionary<Guid, StoredDocument>();

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                reply = Route(request);
            }
            catch (Exception e)
            {
                reply = Reply.Error(500, $"Internal error: {e.GetType().Name}: {e.Message}");
            }

            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {request.HttpMethod} {request.RawUrl} -> {reply.Status}{(reply.Note == null ? string.Empty : " " + reply.Note)}");
            try
            {
                reply.WriteTo(context.Response);
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                Console.WriteLine($"  (the client went away: {e.Message})");
            }
        }

        private Reply Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var method = request.HttpMethod;

            if (method == "POST" && path == "/_admin/expire-tokens")
                return ExpireTokens();
            if (method == "GET" && path.EndsWith("/auth/key", StringComparison.Ordinal))
                return GetKey();
            if (method == "POST" && path.EndsWith("/auth/simpleSignIn", StringComparison.Ordinal))
                return SignIn(ReadBody(request));
            if (method == "POST" && path.EndsWith("/lk/documents/create", StringComparison.Ordinal))
                return CreateDocument(request);

            var info = DocumentInfoPath.Match(path);
            if (method == "GET" && info.Success)
                return GetDocumentInfo(request, info.Groups[1].Value);

            return Reply.Error(404, $"No such endpoint: {method} {path}");
        }

        private Reply GetKey()
        {
            var uuid = Guid.NewGuid();
            var data = RandomLetters(30);
            challenges[uuid] = data;
            return Reply.Json(200, new { uuid, data });
        }

        /// <summary>
        /// Body {uuid, data, inn}: data is an attached CMS signature whose content is the challenge
        /// handed out with uuid. Each uuid can be used once.
        /// </summary>
        private Reply SignIn(string text)
        {
            var body = ParseObject(text);
            if (body == null)
                return Reply.Error(400, "The body is not a JSON object.");
            if (!Guid.TryParse(Str(body, "uuid"), out var uuid) || string.IsNullOrEmpty(Str(body, "data")))
                return Reply.Error(400, "uuid and data are required.");
            if (!challenges.TryRemove(uuid, out var challenge))
                return Reply.Error(401, $"Unknown or already used uuid {uuid}.");

            SignedCms cms;
            try
            {
                cms = new SignedCms();
                cms.Decode(Convert.FromBase64String(Str(body, "data")));
                cms.CheckSignature(true);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return Reply.Error(401, $"The signature does not verify: {e.Message}");
            }

            if (!cms.ContentInfo.Content.SequenceEqual(Encoding.UTF8.GetBytes(challenge)))
                return Reply.Error(401, "The signed content is not the challenge issued with this uuid.");

            var signer = cms.SignerInfos[0].Certificate;
            var token = Convert.ToBase64String(RandomBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            sessions[token] = new Session(Str(body, "inn"), signer.Thumbprint, signer.GetNameInfo(X509NameType.SimpleName, false));
            return Reply.Json(200, new { token });
        }

        /// <summary>
        /// Body {document_format, product_document, type, signature}: product_document is the
        /// Base64 document JSON, signature a detached CMS signature over its decoded bytes made
        /// with the certificate that signed in. Answers the new document id as plain text.
        /// </summary>
        private Reply CreateDocument(HttpListenerRequest request)
        {
            var session = Authenticate(request);
            if (session == null)
                return Reply.Error(401, "Missing or unknown bearer token.");

            var productGroup = request.QueryString["pg"];
            if (string.IsNullOrEmpty(productGroup))
                return Reply.Error(400, "The query parameter pg (product group) is required.");

            var body = ParseObject(ReadBody(request));
            if (body == null)
                return Reply.Error(400, "The body is not a JSON object.");
            if (Str(body, "document_format") != "MANUAL")
                return Reply.Error(400, $"document_format '{Str(body, "document_format")}' is not supported; MANUAL is.");
            var type = Str(body, "type");
            if (!DocumentTypes.Contains(type))
                return Reply.Error(400, $"Unknown document type '{type}'; expected one of {string.Join(", ", DocumentTypes)}.");

            byte[] content;
            try
            {
                content = Convert.FromBase64String(Str(body, "product_document") ?? string.Empty);
            }
            catch (FormatException)
            {
                return Reply.Error(400, "product_document is not Base64.");
            }

            if (content.Length == 0)
                return Reply.Error(400, "product_document is empty.");

            SignedCms cms;
            try
            {
                cms = new SignedCms(new ContentInfo(content), true);
                cms.Decode(Convert.FromBase64String(Str(body, "signature") ?? string.Empty));
                cms.CheckSignature(true);
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return Reply.Error(400, $"The signature of product_document does not verify: {e.Message}");
            }

            if (cms.SignerInfos[0].Certificate.Thumbprint != session.CertificateThumbprint)
                return Reply.Error(400, "The document is signed with a certificate other than the one used to sign in.");

            var document = ParseObject(Encoding.UTF8.GetString(content));
            if (document == null)
                return Reply.Error(400, "product_document is not a JSON object.");

            var id = Guid.NewGuid();
            // The status is decided here, at once, when the document is created, so the info call
            // never reports a document still being processed, unlike the real service, which
            // checks documents after accepting them.
            var errors = DocumentChecks.Check(type, document, session.Inn);
            documents[id] = new StoredDocument(type, productGroup, document, Convert.ToBase64String(content), session, errors);
            return Reply.Text(200, id.ToString());
        }

        /// <summary>
        /// Answers a one-item array: the document's status (CHECKED_OK, or CHECKED_NOT_OK with the
        /// problems found in it) and, with body=true, the document JSON as it was sent.
        /// </summary>
        private Reply GetDocumentInfo(HttpListenerRequest request, string idText)
        {
            if (Authenticate(request) == null)
                return Reply.Error(401, "Missing or unknown bearer token.");
            if (!Guid.TryParse(idText, out var id) || !documents.TryGetValue(id, out var document))
                return Reply.Error(404, $"Document {idText} not found.");

            var productGroup = request.QueryString["pg"];
            if (!string.IsNullOrEmpty(productGroup) && productGroup != document.ProductGroup)
                return Reply.Error(404, $"Document {id} not found in product group '{productGroup}' (it is in '{document.ProductGroup}').");

            var date = document.ReceivedAt.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
            var info = new
            {
                number = id.ToString(),
                docDate = date,
                receivedAt = date,
                type = document.Type,
                status = document.Errors.Count == 0 ? "CHECKED_OK" : "CHECKED_NOT_OK",
                senderInn = document.Sender.Inn,
                senderName = document.Sender.Name,
                productGroup = new[] { document.ProductGroup },
                body = request.QueryString["body"] == "true" ? document.Body : null,
                content = document.Base64Content,
                errors = document.Errors.Select(e => e.Message).ToList(),
                docErrors = new string[0],
                commonErrors = document.Errors.Select(e => new { errorCode = "INVALID_CONTENT", errorMessage = e.Message, errorObject = e.Field }).ToList()
            };
            return Reply.Json(200, new[] { info });
        }

        private Reply ExpireTokens()
        {
            var count = sessions.Count;
            sessions.Clear();
            return Reply.Json(200, new { expired = count });
        }

        private Session Authenticate(HttpListenerRequest request)
        {
            const string prefix = "Bearer ";
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return sessions.TryGetValue(header.Substring(prefix.Length).Trim(), out var session) ? session : null;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Dates stay the strings that were sent, so a stored document is answered back unchanged.
        /// </summary>
        private static JObject ParseObject(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<JToken>(text, ReadSettings) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>A string field, or null when it is missing or not a string.</summary>
        private static string Str(JObject body, string field)
        {
            var token = body[field];
            return token != null && token.Type == JTokenType.String ? (string)token : null;
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }

        private static string RandomLetters(int count)
        {
            return new string(RandomBytes(count).Select(b => (char)('A' + b % 26)).ToArray());
        }

        private sealed class Session
        {
            public Session(string inn, string certificateThumbprint, string name)
            {
                Inn = inn;
                CertificateThumbprint = certificateThumbprint;
                Name = name;
            }

            public string Inn { get; }
            public string CertificateThumbprint { get; }
            public string Name { get; }
        }

        private sealed class StoredDocument
        {
            public StoredDocument(string type, string productGroup, JObject body, string base64Content, Session sender, List<DocumentError> errors)
            {
                Type = type;
                ProductGroup = productGroup;
                Body = body;
                Base64Content = base64Content;
                Sender = sender;
                Errors = errors;
                ReceivedAt = DateTime.UtcNow;
            }

            public string Type { get; }
            public string ProductGroup { get; }
            public JObject Body { get; }
            public string Base64Content { get; }
            public Session Sender { get; }
            public List<DocumentError> Errors { get; }
            public DateTime ReceivedAt { get; }
        }

        private sealed class Reply
        {
            private Reply(int status, string contentType, string body, string note)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
                Note = note;
            }

            public int Status { get; }
            public string ContentType { get; }
            public string Body { get; }
            /// <summary>Logged after the status: the error message of an error reply.</summary>
            public string Note { get; }

            public static Reply Json(int status, object value) =>
                new Reply(status, "application/json; charset=utf-8", JsonConvert.SerializeObject(value, WriteSettings), null);

            public static Reply Text(int status, string text) =>
                new Reply(status, "text/plain; charset=utf-8", text, null);

            /// <summary>006 reads error_message from a failed response.</summary>
            public static Reply Error(int status, string message) =>
                new Reply(status, "application/json; charset=utf-8", JsonConvert.SerializeObject(new { error_message = message }), message);

            public void WriteTo(HttpListenerResponse response)
            {
                var bytes = Encoding.UTF8.GetBytes(Body);
                response.StatusCode = Status;
                response.ContentType = ContentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }
    }
}
