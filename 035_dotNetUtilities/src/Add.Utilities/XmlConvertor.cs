/*
 * Serializes arrays of T to XML text and back with XmlSerializer, using a root element named
 * Elements. A serializer is built once per combination of array type and extra types and kept in a
 * static map guarded by a lock. ToXmlString finds the subclass types among the elements itself.
 * FromXmlString must be given the same extra types to read such elements back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Add.Utilities
{
	public sealed class XmlConvertor
	{
		private static readonly Dictionary<string, XmlSerializer> _xmlSerializersMap = new Dictionary<string, XmlSerializer>();
		private static readonly object _locker = new object();

		private static int TypesComparer(Type type1, Type type2)
		{
			return String.Compare(type1.FullName, type2.FullName, StringComparison.InvariantCulture);
		}

		private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
		{
			StringBuilder key = new StringBuilder();
			key.Append(type.FullName);
			foreach (Type extraType in extraTypes)
			{
				// The root type is left out of the key, but extraTypes order counts, so the same
				// types in another order build a second serializer.
				if (extraType != type)
				{
					key.Append(extraType.FullName);
				}
			}

			lock (_locker)
			{
				// Lookup and insert happen under one lock, so two threads cannot both add the same
				// key.
				if (!_xmlSerializersMap.ContainsKey(key.ToString()))
				{
					XmlRootAttribute root = new XmlRootAttribute("Elements");
					XmlSerializer serializer = new XmlSerializer(type, null, extraTypes, root, null);
					_xmlSerializersMap.Add(key.ToString(), serializer);
					return serializer;
				}

				return _xmlSerializersMap[key.ToString()];
			}
		}

		public static Type[] GetTypes<T>(T[] elements)
		{
			if (elements == null)
			{
				return null;
			}

			List<Type> types = new List<Type>();
			foreach (var element in elements)
			{
				// Only runtime types that differ from T are collected, each once. Sorting by full
				// name then makes the list, and so the cache key, independent of element order.
				if (element.GetType() != typeof(T) && !types.Contains(element.GetType()))
				{
					types.Add(element.GetType());
				}
			}

			types.Sort(TypesComparer);

			return types.ToArray();
		}

		public static string ToXmlString<T>(params T[] elements)
		{
			if ((elements == null) || (elements.Length == 0))
			{
				return String.Empty;
			}

			using (var memoryStream = new MemoryStream())
			{
				var types = GetTypes(elements);
				var serializer = GetSerializer(typeof(T[]), types);
				serializer.Serialize(memoryStream, elements);
				var bufferBytes = memoryStream.ToArray();
				var encoding = new UTF8Encoding();
				return encoding.GetString(bufferBytes, 0, bufferBytes.Length);
			}
		}

		public static T[] FromXmlString<T>(string xml, params Type[] extraTypes)
		{
			T[] result;

			if (String.IsNullOrEmpty(xml))
			{
				return new T[] { };
			}

			var serializer = GetSerializer(typeof(T[]), extraTypes);
			var encoding = new UTF8Encoding();
			var buffer = encoding.GetBytes(xml);
			using (var memStream = new MemoryStream(buffer))
			{
				result = (T[])serializer.Deserialize(memStream);
			}

			return result;
		}
	}
}
