// Stand-in for the Chestny Znak marking service (true API), used in tests and local runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ChestnyZnakServer
{
    /// <summary>One problem found in a document: the field it is in and what is wrong.</summary>
    internal sealed class DocumentError
    {
        public DocumentError(string field, string message)
        {
            Field = field;
            Message = $"{field}: {message}";
        }

        public string Field { get; }
        public string Message { get; }
    }

    /// <summary>
    /// Checks the documents 006 sends, field by field as 006 writes them: CONNECT_TAP
    /// (participantInn, participantKpp or fiasId, codes[cis, connectDate, expirationDate]),
    /// LK_RECEIPT (inn, action, action_date, the optional primary document, products[cis], kpp,
    /// fias_id) and LK_GTIN_RECEIPT (inn, action, action_date, the primary document,
    /// products[gtin, gtin_quantity]). No errors means the document is CHECKED_OK.
    /// </summary>
    internal static class DocumentChecks
    {
        /// <summary>A keg code as 006 cuts it from a mark: "01", a 14-digit GTIN, "21", a serial without GS.</summary>
        private static readonly Regex Cis = new Regex(@"^01\d{14}21[\x21-\x7E]{1,20}$");
        private static readonly Regex Gtin = new Regex(@"^(\d{8}|\d{12,14})$");
        private static readonly Regex Inn = new Regex(@"^(\d{10}|\d{12})$");
        private static readonly Regex Kpp = new Regex(@"^\d{4}[0-9A-Z]{2}\d{3}$");
        private static readonly Regex ActionCode = new Regex(@"^[A-Z][A-Z_]*$");

        public static List<DocumentError> Check(string type, JObject document, string senderInn)
        {
            var errors = new List<DocumentError>();
            switch (type)
            {
                case "CONNECT_TAP":
                    CheckInn(document, "participantInn", senderInn, errors);
                    CheckKppOrFias(document, "participantKpp", "fiasId", true, errors);
                    CheckItems(document, "codes", errors, (code, path) =>
                    {
                        CheckCis(code, path, errors);
                        var connectDate = CheckDate(code, "connectDate", path, true, errors);
                        var expirationDate = CheckDate(code, "expirationDate", path, false, errors);
                        if (connectDate.HasValue && expirationDate.HasValue && expirationDate < connectDate)
                            errors.Add(new DocumentError($"{path}.expirationDate", "is before connectDate"));
                    });
                    break;

                case "LK_RECEIPT":
                    CheckInn(document, "inn", senderInn, errors);
                    CheckAction(document, errors);
                    CheckDate(document, "action_date", null, true, errors);
                    CheckKppOrFias(document, "kpp", "fias_id", false, errors);
                    // The primary document is optional, but comes whole when it comes.
                    var hasPrimaryDocument = Text(document, "document_type") != null || Text(document, "document_number") != null || Text(document, "document_date") != null;
                    CheckPrimaryDocument(document, hasPrimaryDocument, errors);
                    CheckItems(document, "products", errors, (product, path) => CheckCis(product, path, errors));
                    break;

                case "LK_GTIN_RECEIPT":
                    CheckInn(document, "inn", senderInn, errors);
                    CheckAction(document, errors);
                    CheckDate(document, "action_date", null, true, errors);
                    CheckPrimaryDocument(document, true, errors);
                    CheckItems(document, "products", errors, (product, path) =>
                    {
                        var gtin = Text(product, "gtin");
                        if (gtin == null || !Gtin.IsMatch(gtin))
                            errors.Add(new DocumentError($"{path}.gtin", $"'{gtin}' is not a GTIN (8, 12, 13 or 14 digits)"));
                        var quantity = product["gtin_quantity"];
                        if (quantity == null || quantity.Type != JTokenType.Integer || (long)quantity <= 0)
                            errors.Add(new DocumentError($"{path}.gtin_quantity", $"'{quantity}' is not a positive whole number"));
                    });
                    break;
            }

            return errors;
        }

        private static void CheckInn(JObject document, string field, string senderInn, List<DocumentError> errors)
        {
            var inn = Text(document, field);
            if (inn == null || !Inn.IsMatch(inn))
                errors.Add(new DocumentError(field, $"'{inn}' is not an INN (10 or 12 digits)"));
            else if (!string.IsNullOrEmpty(senderInn) && inn != senderInn)
                errors.Add(new DocumentError(field, $"'{inn}' is not the participant signed in ({senderInn})"));
        }

        /// <summary>Formats are checked when present; a connect-tap document needs exactly one of the two.</summary>
        private static void CheckKppOrFias(JObject document, string kppField, string fiasField, bool exactlyOne, List<DocumentError> errors)
        {
            var kpp = Text(document, kppField);
            var fias = Text(document, fiasField);
            if (kpp != null && !Kpp.IsMatch(kpp))
                errors.Add(new DocumentError(kppField, $"'{kpp}' is not a KPP (9 characters)"));
            if (fias != null && !Guid.TryParseExact(fias, "D", out _))
                errors.Add(new DocumentError(fiasField, $"'{fias}' is not a FIAS id (a GUID)"));
            if (exactlyOne && (kpp == null) == (fias == null))
                errors.Add(new DocumentError(kppField, $"exactly one of {kppField} and {fiasField} is required"));
        }

        private static void CheckAction(JObject document, List<DocumentError> errors)
        {
            var action = Text(document, "action");
            if (action == null || !ActionCode.IsMatch(action))
                errors.Add(new DocumentError("action", $"'{action}' is not an action code such as RETAIL"));
        }

        private static void CheckPrimaryDocument(JObject document, bool required, List<DocumentError> errors)
        {
            if (!required)
                return;
            if (Text(document, "document_type") == null)
                errors.Add(new DocumentError("document_type", "is required"));
            if (Text(document, "document_number") == null)
                errors.Add(new DocumentError("document_number", "is required"));
            CheckDate(document, "document_date", null, true, errors);
        }

        private static void CheckCis(JObject item, string path, List<DocumentError> errors)
        {
            var cis = Text(item, "cis");
            if (cis == null || !Cis.IsMatch(cis))
                errors.Add(new DocumentError($"{path}.cis", $"'{cis}' is not an identification code (01 + 14-digit GTIN + 21 + serial)"));
        }

        /// <summary>Dates are sent as yyyy-MM-dd.</summary>
        private static DateTime? CheckDate(JObject item, string field, string path, bool required, List<DocumentError> errors)
        {
            var fieldPath = path == null ? field : $"{path}.{field}";
            var text = Text(item, field);
            if (text == null)
            {
                if (required)
                    errors.Add(new DocumentError(fieldPath, "is required"));
                return null;
            }

            if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            errors.Add(new DocumentError(fieldPath, $"'{text}' is not a date (yyyy-MM-dd)"));
            return null;
        }

        /// <summary>The list must be non-empty; each item is checked, and a cis must not repeat.</summary>
        private static void CheckItems(JObject document, string field, List<DocumentError> errors, Action<JObject, string> checkItem)
        {
            if (!(document[field] is JArray items) || items.Count == 0)
            {
                errors.Add(new DocumentError(field, "must be a non-empty list"));
                return;
            }

            var seen = new HashSet<string>();
            for (var i = 0; i < items.Count; i++)
            {
                var path = $"{field}[{i}]";
                if (!(items[i] is JObject item))
                {
                    errors.Add(new DocumentError(path, "is not an object"));
                    continue;
                }

                checkItem(item, path);
                var cis = Text(item, "cis");
                if (cis != null && !seen.Add(cis))
                    errors.Add(new DocumentError($"{path}.cis", $"'{cis}' is listed more than once"));
            }
        }

        /// <summary>A missing, null or blank field gives null.</summary>
        private static string Text(JObject item, string field)
        {
            var token = item[field];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            var text = token.Type == JTokenType.String ? (string)token : token.ToString();
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
    }
}
