/*
 * Converts arrays of objects to and from XML strings under a root element named Elements. Both
 * directions get an XmlSerializer from a shared, lock-guarded cache keyed by the array type and
 * the extra element types, so each type combination builds its serializer once. ToXmlString finds
 * the runtime types of the elements itself. FromXmlString must be given the extra types, since the
 * serializer only recognises derived types it was built with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Threading;

namespace Add.Interfaces
{
    /// <summary>
    /// Вспомогательный класс для генерирования XML сериализующего заданный список объектов
    /// </summary>
    public sealed class Convertor
    {
        /// <summary>
        /// Cache of serializers by key string; it is only read or written while Locker is held.
        /// </summary>
        static readonly Dictionary<string, XmlSerializer> XmlSerializersMap =
            new Dictionary<string, XmlSerializer>();
        static readonly object Locker = new object();

        /// <summary>
        /// Builds the key from full type names. For T = Foo with elements of types Bar and Foo, the
        /// key is "Ns.Foo[]" followed by "Ns.Bar" and "Ns.Foo". The same extra types in a different
        /// order give a different key and a second serializer. This XmlSerializer constructor
        /// overload generates a new serializer assembly on each call, so instances are reused.
        /// </summary>
        private static XmlSerializer GetSerializer(Type type, System.Type[] extraTypes)
        {
            var key = new StringBuilder();
            key.Append(type.FullName);
            foreach (var extraType in extraTypes)
            {
                if (extraType == type) continue;
                key.Append(extraType.FullName);
            }
            try
            {
                Monitor.Enter(Locker);
                if (!XmlSerializersMap.ContainsKey(key.ToString()))
                {
                    var xmlRootAttribute = new XmlRootAttribute("Elements");
                    // The root name Elements replaces the default array root, so text written here
                    // can only be read back through this class.
                    var serializer = new XmlSerializer(type, null, extraTypes, xmlRootAttribute, null);
                    XmlSerializersMap.Add(key.ToString(), serializer);
                }
                return XmlSerializersMap[key.ToString()];
            }
            finally
            {
                Monitor.Exit(Locker);
            }
        }

        public static Type[] GetTypes<T>(T[] elements)
        {
            // Sorting the distinct runtime types by full name makes the same set of types give the
            // same cache key, whatever order the elements come in. Returns null for a null array.
            return elements == null ? null :
            elements.Select(x => x.GetType()).Distinct().OrderBy(x => x.FullName).ToArray();
        }

        /// <summary>
        /// Преобразует список объектов в строку Xml
        /// </summary>
        /// <typeparam name="T">Тип объектов, должен быть сериализуемым</typeparam>
        /// <param name="elements">Объекты для сериализации</param>
        /// <returns>Xml строка с сериализованными объектами</returns>
        public static string ToXmlString<T>(params T[] elements)
        {
            // Null or empty input yields an empty string rather than an empty Elements document.
            if (elements == null || elements.Length == 0) return string.Empty;
            string result;
            var extraTypes = GetTypes(elements);
            var serializer = GetSerializer(typeof(T[]), extraTypes);
            var enc = new UTF8Encoding();
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, elements);
                // Rewinds the stream so the reader starts at the first written byte; the text is
                // decoded as UTF-8.
                ms.Position = 0;
                result = new StreamReader(ms, enc).ReadToEnd();
            }
            return result;
        }
        /// <summary>
        /// Преобразует строку Xml в список объектов
        /// </summary>
        /// <typeparam name="T">Тип объектов, должен быть сериализуемым</typeparam>
        /// <param name="xml">Xml строка с сериализованного списка объектов</param>
        /// <returns>Десериализованный список объектов</returns>
        public static T[] FromXmlString<T>(string xml, params Type[] extraTypes)
        {
            // Null or empty text yields an empty array, mirroring ToXmlString.
            if (string.IsNullOrEmpty(xml)) return new T[0];
            T[] result;
            var serializer = GetSerializer(typeof(T[]), extraTypes);

            var enc = new UTF8Encoding();
            using (var ms = new MemoryStream(enc.GetBytes(xml)))
            {
                result = (T[])serializer.Deserialize(ms);
            }
            return result;
        }
    }
}
