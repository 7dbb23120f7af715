using System.IO;
using System.Xml.Serialization;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class Serializer
    {
        public static string SerializeXml(object data)
        {
            // The serializer is built for the runtime type, so a derived object is written with
            // its own members. Null data throws here.
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
