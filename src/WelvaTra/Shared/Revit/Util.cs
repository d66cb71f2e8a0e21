using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WelvaTra.Shared.Revit
{
    /// <summary>
    /// XML serialisation of settings objects, callable as Util.Serialize(obj) or obj.Serialize().
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Null serialises to null.
        /// </summary>
        public static string Serialize<T>(this T obj)
        {
            if (obj == null) return null;
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null, empty or unreadable text gives null (default).
        /// </summary>
        public static T Deserialize<T>(this string text)
        {
            if (string.IsNullOrEmpty(text)) return default;
            try
            {
                using (var reader = new StringReader(text))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (System.InvalidOperationException)
            {
                return default;
            }
            catch (XmlException)
            {
                return default;
            }
        }
    }
}
