using System.IO;
using System.Xml.Serialization;

namespace Ellevel.MTS.MobileApp.Codes.Helpers
{
    /// <summary>
    /// XML round trip for values kept as strings in Settings, such as the signed-in driver.
    /// </summary>
    public class Serialization
    {
        public static Serialization Instance { get; } = new Serialization();

        public string SerializeToString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public T DeserializeFromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
