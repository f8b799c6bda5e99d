/*
 * Contract for turning objects into XML text and back, and for choosing the XML namespace prefixes
 * each UTM post type uses.
 */
using System.Xml.Serialization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Converters
{
    public interface IXmlConverter
    {
        string Serialize<T>(T objectToSerialize, XmlSerializerNamespaces xmlNamespaces = null);
        T Deserialize<T>(string xml);
        XmlSerializerNamespaces GetUtmXmlNamespaces(DocumentPostType postType);
    }
}
