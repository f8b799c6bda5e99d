/*
 * Implements the XML contract with XmlSerializer. Serialize writes an object into an in-memory
 * stream and returns the bytes as UTF-8 text. Deserialize reads text back into a typed object.
 * GetUtmXmlNamespaces builds a prefix set from the post type, which callers pass into Serialize.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters
{
    public class XmlConverter : IXmlConverter
    {
        #region IXmlConverter Members

        public string Serialize<T>(T objectToSerialize, XmlSerializerNamespaces xmlNamespaces = null)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(memoryStream))
                {
                    // The namespace set passed here decides which prefixes appear in the output;
                    // without one, the serializer falls back to its own defaults.
                    xmlSerializer.Serialize(streamWriter, objectToSerialize, xmlNamespaces);
                    var buffer = memoryStream.ToArray();
                    return Encoding.UTF8.GetString(buffer);
                }
            }
        }

        public T Deserialize<T>(string xml)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                // Throws InvalidOperationException when the XML does not fit T's serialization
                // shape, for example when the root element differs.
                return (T)xmlSerializer.Deserialize(reader);
            }
        }

        public XmlSerializerNamespaces GetUtmXmlNamespaces(DocumentPostType postType)
        {
            var ns = new XmlSerializerNamespaces();
            // The "ns" prefix is added for every accepted post type; the switch adds the rest.
            ns.Add("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
            switch (postType)
            {
            case DocumentPostType.Cheque:
                ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                ns.Add("ck", "http://fsrar.ru/WEGAIS/ChequeV4");
                ns.Add("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
                ns.Add("pref", "http://fsrar.ru/WEGAIS/ProductRef_v2");
                break;
            case DocumentPostType.ExciseStampAvailability:
                // An empty prefix makes this the default namespace, so unprefixed elements belong
                // to it.
                ns.Add("", "http://fsrar.ru/WEGAIS/QueryFilter");
                break;
            // Any other enum value, including one added later, throws instead of returning a
            // partial set.
            default:
                throw new ArgumentOutOfRangeException(nameof(postType), postType, null);
            }
            return ns;
        }

        #endregion
    }
}
