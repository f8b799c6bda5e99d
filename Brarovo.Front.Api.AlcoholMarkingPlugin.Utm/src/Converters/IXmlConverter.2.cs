/*
 * Declares conversion between objects and XML strings, plus choosing the serializer namespaces to
 * use for a document post type.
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
