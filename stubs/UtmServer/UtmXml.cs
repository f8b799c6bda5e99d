// Stand-in for the EGAIS transport module (UTM) used in tests and local runs: reading the documents it is sent and writing its replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace UtmServer
{
    internal sealed class Cheque
    {
        public bool Refund;
        public string Summary;
        public List<ChequeLine> Lines = new List<ChequeLine>();
    }

    /// <summary>
    /// Requests are read by local element names, whatever their namespaces or prefixes. Replies use
    /// the root "A" (no namespace) for cheques and errors, and a Documents/Document/ReplyFilter
    /// document for stamp queries, as the plug-in's transport client deserializes them.
    /// </summary>
    internal static class UtmXml
    {
        public const string SaleType = "Продажа";
        public const string RefundType = "Возврат";
        public const string CheckPassed = "Проверка пройдена";
        private static readonly XNamespace DocNs = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
        private static readonly XNamespace ReplyNs = "http://fsrar.ru/WEGAIS/ReplyFilter";
        private const string Version = "2";

        /// <summary>Throws XmlException for malformed text.</summary>
        public static XDocument Parse(string xml) => XDocument.Parse(xml.TrimStart('\uFEFF', ' ', '\r', '\n', '\t'));

        /// <summary>Throws FormatException when the document is not a usable ChequeV4.</summary>
        public static Cheque ReadCheque(XDocument doc)
        {
            var cheque = Find(doc, "ChequeV4") ?? throw new FormatException("no ChequeV4 element");
            var header = Child(cheque, "Header") ?? throw new FormatException("no ChequeV4 Header element");
            var type = Child(header, "Type")?.Value.Trim();
            if (type != SaleType && type != RefundType)
                throw new FormatException($"cheque Type '{type}' is neither '{SaleType}' nor '{RefundType}'");

            var result = new Cheque
            {
                Refund = type == RefundType,
                Summary = $"kassa {Child(header, "Kassa")?.Value}, shift {Child(header, "Shift")?.Value}, number {Child(header, "Number")?.Value}"
            };
            var items = cheque.Descendants().Where(e => e.Name.LocalName == "Catering" || e.Name.LocalName == "Bottle");
            foreach (var item in items)
            {
                var stamp = Child(item, "Barcode")?.Value.Trim();
                if (string.IsNullOrEmpty(stamp))
                    throw new FormatException($"a {item.Name.LocalName} element has no Barcode");
                decimal? volume = null;
                var volumeText = Child(item, "Volume")?.Value.Trim();
                if (!string.IsNullOrEmpty(volumeText))
                {
                    if (!decimal.TryParse(volumeText, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) || parsed < 0)
                        throw new FormatException($"Volume '{volumeText}' of stamp {stamp} is not a non-negative number");
                    volume = parsed;
                }
                result.Lines.Add(new ChequeLine { Stamp = stamp, VolumeMl = volume });
            }
            if (result.Lines.Count == 0)
                throw new FormatException("the cheque has no Catering or Bottle with a Barcode");
            return result;
        }

        /// <summary>Returns the FSRAR id (may be null) and the bc stamps; throws FormatException without a QueryFilter.</summary>
        public static List<string> ReadQuery(XDocument doc, out string fsrarId)
        {
            fsrarId = Find(doc, "FSRAR_ID")?.Value.Trim();
            var filter = Find(doc, "QueryFilter") ?? throw new FormatException("no QueryFilter element");
            var stamps = filter.Descendants().Where(e => e.Name.LocalName == "bc")
                .Select(e => e.Value.Trim()).Where(s => s.Length > 0).Distinct().ToList();
            if (stamps.Count == 0)
                throw new FormatException("the QueryFilter has no bc element");
            return stamps;
        }

        public static string OkBody(string url, string sign) =>
            Compact(new XElement("A", new XElement("url", url), new XElement("sign", sign), new XElement("ver", Version)));

        /// <summary>
        /// Written without any whitespace between elements: the client takes the text after the
        /// last space of the whole body as the volume of a volume-balance error.
        /// </summary>
        public static string ErrorBody(string error) =>
            Compact(new XElement("A", new XElement("error", error), new XElement("ver", Version)));

        public static string ReplyFilterBody(string fsrarId, string result, IEnumerable<string> failedStamps) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + new XElement(DocNs + "Documents",
                new XAttribute(XNamespace.Xmlns + "ns", DocNs.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "rf", ReplyNs.NamespaceName),
                new XElement(DocNs + "Owner", new XElement(DocNs + "FSRAR_ID", fsrarId ?? "")),
                new XElement(DocNs + "Document",
                    new XElement(DocNs + "ReplyFilter",
                        new XElement(ReplyNs + "result", result),
                        failedStamps.Select(s => new XElement(ReplyNs + "bc", s)))));

        private static string Compact(XElement element) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + element.ToString(SaveOptions.DisableFormatting);

        private static XElement Find(XContainer root, string localName) =>
            root.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);

        private static XElement Child(XElement parent, string localName) =>
            parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
    }
}
