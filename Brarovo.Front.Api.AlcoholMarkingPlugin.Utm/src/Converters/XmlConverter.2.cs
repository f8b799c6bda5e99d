/*
 * Converts objects to and from XML strings with XmlSerializer and builds the namespace prefix sets
 * for UTM documents. Serialize writes through a StreamWriter into an in-memory buffer and decodes
 * the bytes as text. Deserialize reads straight from the string. GetUtmXmlNamespaces returns a
 * prefix set chosen by DocumentPostType, which fits Serialize's optional namespaces parameter.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters
{
    /// <summary>
    /// Класс, отвечающий за процессы сериализации, десериализации.
    /// </summary>
    internal static class XmlConverter
    {
        /// <summary>
        /// Выполняет процесс сериализации полученного объекта.
        /// </summary>
        /// <param name="objectToSerialize"> Объект, подлежащий сериализации. </param>
        /// <returns> Последовательность символов, содержащая в себе сериализованный объект. </returns>
        public static string Serialize<T>(T objectToSerialize, XmlSerializerNamespaces xmlNamespaces = null)
        {
            // A new serializer is built on every call for the static type T, not the runtime type
            // of the argument.
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                xmlSerializer.Serialize(writer, objectToSerialize, xmlNamespaces);
                var bytes = stream.ToArray();
                // Decoding as UTF-8 matches the default encoding of a StreamWriter created without
                // an explicit encoding.
                return Encoding.UTF8.GetString(bytes);
            }
        }

        /// <summary>
        /// Выполняет процесс десериализации полученного объекта.
        /// </summary>
        /// <param name="xml"> XML-строка. </param>
        /// <returns> Десериализованный объект заданного типа. </returns>
        public static T Deserialize<T>(string xml)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var reader = new StringReader(xml))
                return (T) xmlSerializer.Deserialize(reader);
        }

        public static XmlSerializerNamespaces GetUtmXmlNamespaces(DocumentPostType postType)
        {
            var xmlNamespaces = new XmlSerializerNamespaces();
            // The "ns" prefix is added before the switch, so every supported post type shares it.
            xmlNamespaces.Add("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");

            switch (postType)
            {
                case DocumentPostType.Cheque:
                    xmlNamespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    xmlNamespaces.Add("ck", "http://fsrar.ru/WEGAIS/ChequeV4");
                    xmlNamespaces.Add("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
                    xmlNamespaces.Add("pref", "http://fsrar.ru/WEGAIS/ProductRef_v2");
                    break;
                case DocumentPostType.ExciseStampAvailability:
                    // An empty prefix makes QueryFilter the default namespace, so its elements are
                    // written without a prefix.
                    xmlNamespaces.Add("", "http://fsrar.ru/WEGAIS/QueryFilter");
                    break;
                default:
                    // Any value outside the two handled cases throws, so callers never get a set
                    // holding only the "ns" prefix.
                    throw new ArgumentOutOfRangeException(nameof(postType), postType, null);
            }

            return xmlNamespaces;
        }
    }
}
