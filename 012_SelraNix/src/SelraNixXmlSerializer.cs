/*
 * Converts typed data values and request descriptors to and from indented XML text. A data value
 * is written recursively as nested elements whose short names come from a tag map that the static
 * constructor builds once, and the inverse of that map reads them back. Each descriptor kind has a
 * string entry point that opens a StringWriter or StringReader, writes or checks the outer
 * element, and passes the XmlTextWriter or XmlTextReader to an overload that handles only the
 * inner elements. The larger descriptors call the smaller ones' overloads in sequence, so each
 * reader overload must leave the reader on the next content node. The string readers turn off
 * external resolution and rethrow parse errors as XmlException with line and position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace SelraNix
{
	/// <summary>
	/// Holds no state except the two tag maps, which are filled once before first use and only read
	/// afterwards.
	/// </summary>
	public static class CosemXmlSerializer
	{
		/// <summary>
		/// Root element name used only by the string form of DataToXml; XmlToData accepts a root of
		/// any name.
		/// </summary>
		private const string	_tagData		= "Data";
		/// <summary>
		/// Two uppercase hex digits per byte, zero-padded, so 0x0A becomes "0A"; every hex field
		/// read back in this class depends on exactly two characters per byte.
		/// </summary>
		private const string	_formatBin		= "{0:X2}";

		/// <summary>
		/// Outer element names that the string entry points write and require; the writer and
		/// reader overloads handle only what lies inside them.
		/// </summary>
		private const string	_tagCosemObjectReference					= "CosemObjectReference";
		private const string	_tagCosemAttributeDescriptor				= "CosemAttributeDescriptor";
		private const string	_tagCosemMethodDescriptor 					= "CosemMethodDescriptor";
		private const string	_tagSelectiveAccessDescriptor				= "SelectiveAccessDescriptor";
		private const string	_tagGetAccessDescriptor						= "GetAccessDescriptor";
		private const string	_tagSetAccessDescriptor						= "SetAccessDescriptor";
		private const string	_tagActionAccessDescriptor					= "ActionAccessDescriptor";

		/// <summary>
		/// Child element names inside descriptors; the readers match them exactly, including case.
		/// </summary>
		private const string	_tagClassId 		= "ClassId";
		private const string	_tagInstanceId 		= "InstanceId";
		private const string	_tagAttributeId 	= "AttributeId";
		private const string	_tagMethodId 		= "MethodId";
		private const string	_tagAccessSelector 	= "AccessSelector";
		private const string	_tagAccessParameters= "AccessParameters";
		private const string	_tagAccessSelection	= "AccessSelection";
		private const string	_tagValue 			= "Value";
		private const string	_tagMethodInvocationParameters	= "MethodInvocationParameters";
		private const string	_tagGetDataResult				= "GetDataResult";
		private const string	_tagResult 						= "Result";

		/// <summary>
		/// Prefix for the XmlException raised when an element name is not a known data tag.
		/// </summary>
		private const string	_invalidTagString 				= "Invalid tag";

		/// <summary>
		/// Runs before any member is used, so both maps exist before the first serialization or
		/// parse.
		/// </summary>
		static CosemXmlSerializer()
		{
			InitDataSerializer();
		}

		/// <summary>
		/// Tag to element name, used when writing; a tag absent from this map cannot be serialized.
		/// </summary>
		static private Dictionary<Data.Tag, string>	_dataTagToStringDictionary;
		/// <summary>
		/// Inverse of the map above, used when reading; the reader rejects any element name that is
		/// not in it.
		/// </summary>
		static private Dictionary<string, Data.Tag>	_stringToDataTagDictionary;

		static void InitDataSerializer()
		{
			// Each element name must be unique, because the inverse map is filled with Add, which
			// throws on a duplicate key and would make the static constructor fail.
			_dataTagToStringDictionary = new Dictionary<Data.Tag, string>()
			{
				{	Data.Tag.NullData,			"N" 		},
				{	Data.Tag.Array, 			"A" 		},
				{	Data.Tag.Structure, 		"S" 		},
				{	Data.Tag.Boolean, 			"B" 		},
				{	Data.Tag.BitString, 		"BS" 		},
				{	Data.Tag.DoubleLong, 		"DL" 		},
				{	Data.Tag.DoubleLongUnsigned,"DLU"		},
				{	Data.Tag.OctetString, 		"OS" 		},
				{	Data.Tag.VisibleString, 	"VS" 		},
				{	Data.Tag.Utf8String, 		"UTF8" 		},
				{	Data.Tag.Bcd, 				"BCD" 		},
				{	Data.Tag.Integer, 			"I" 		},
				{	Data.Tag.Long, 				"L" 		},
				{	Data.Tag.Unsigned, 			"U" 		},
				{	Data.Tag.LongUnsigned, 		"LU" 		},
				{	Data.Tag.Long64,		 	"L64" 		},
				{	Data.Tag.Long64Unsigned,	"L64U" 		},
				{	Data.Tag.Enum, 				"E" 		},
				{	Data.Tag.Float32, 			"F32" 		},
				{	Data.Tag.Float64, 			"F64" 		},
				{	Data.Tag.DateTime, 			"DT" 		},
				{	Data.Tag.Date, 				"D" 		},
				{	Data.Tag.Time, 				"T" 		},
				{	Data.Tag.DontCare, 			"DC" 		},
				{	Data.Tag.UtcDateTime32,		"UDT32" 	},
				{	Data.Tag.UtcDateTime40,		"UDT40" 	},
				{	Data.Tag.Long40,			"L40" 		},
				{	Data.Tag.Long40Unsigned,	"LU40" 		}
			};

			_stringToDataTagDictionary = new Dictionary<string, Data.Tag>();
			foreach (KeyValuePair<Data.Tag, string> kvp in _dataTagToStringDictionary)
			{
				_stringToDataTagDictionary.Add(kvp.Value, kvp.Key);
			}
		}

		#region Data Xml Serialization/Deserialization

		/// <summary>
		/// Converts Data into its Xml representaion
		/// </summary>
		/// <returns>xml string</returns>
		static public string DataToXml(Data data)
		{
			// The XmlTextWriter writes no XML declaration because WriteStartDocument is never
			// called, so the text starts directly at the Data element.
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagData);
				// Produces one child element inside Data; for example, an Unsigned value of 5
				// gives a U element with text 5.
				DataToXml(data, w); 	// recursive
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Serializes Data into Xml and writes it using Xml writer
		/// </summary>
		static public void DataToXml(Data data, XmlWriter w)
		{
			// A tag missing from the name map stops serialization here with a CosemException
			// before anything is written for this value.
			if (!_dataTagToStringDictionary.ContainsKey(data.CosemTag))
			{
				throw new CosemException(string.Format("Tag {0} not supported", data.CosemTag));
			}
			string s = _dataTagToStringDictionary[data.CosemTag];

			// Tags with no case below, such as NullData and DontCare, get no content, so the
			// element stays empty and the reader turns it back into a fresh Data of that tag.
			w.WriteStartElement(s); // open Tag
			StringBuilder sb;
			List<byte> tempBytes;
			switch (data.CosemTag)
			{
				// Arrays and structures write their entries as nested value elements, in order;
				// the reader rebuilds them in the same order by looping while it sees child
				// elements.
				case Data.Tag.Array:
					foreach (Data d in data.Array)
						DataToXml(d, w); // recursive call
					break;
				case Data.Tag.Structure:
					foreach (Data d in data.Structure)
						DataToXml(d, w); // recursive call
					break;
				case Data.Tag.BitString:
					// One character per entry: zero becomes '0' and any other value becomes '1',
					// so entries 0, 3, 1 give "011".
					sb = new StringBuilder(data.BitString.Count);
					foreach (byte b in data.BitString)
						sb.Append(b == 0 ? '0' : '1');
					w.WriteValue(sb.ToString());
					break;
				case Data.Tag.OctetString:
					// Hex text with no separators; bytes 0x01 and 0xAB give "01AB".
					sb = new StringBuilder(data.OctetString.Count);
					foreach (byte b in data.OctetString)
						sb.AppendFormat(_formatBin, b);
					w.WriteValue(sb.ToString());
					break;
				case Data.Tag.VisibleString:
					w.WriteValue(data.VisibleString);
					break;
				case Data.Tag.Utf8String:
					w.WriteValue(data.Utf8String);
					break;
				case Data.Tag.DoubleLong:
					// Integer types are written with their default ToString and read back with the
					// Parse of the matching type, so a value outside that type's range fails on
					// reading with OverflowException.
					w.WriteValue(data.DoubleLong.ToString());
					break;
				case Data.Tag.DoubleLongUnsigned:
					w.WriteValue(data.DoubleLongUnsigned.ToString());
					break;
				case Data.Tag.Enum:
					// The reader parses this text with byte.Parse, so only a decimal number from 0
					// to 255 reads back.
					w.WriteValue(data.Enum.ToString());
					break;
				case Data.Tag.Float32:
					// Floats are written with the default ToString, and the reader parses them
					// with the default Parse.
					w.WriteValue(data.Float32.ToString());
					break;
				case Data.Tag.Float64:
					w.WriteValue(data.Float64.ToString());
					break;
				case Data.Tag.Integer:
					w.WriteValue(data.Integer.ToString());
					break;
				case Data.Tag.Long:
					w.WriteValue(data.Long.ToString());
					break;
				case Data.Tag.Long64:
					w.WriteValue(data.Long64.ToString());
					break;
				case Data.Tag.Long64Unsigned:
					w.WriteValue(data.Long64Unsigned.ToString());
					break;
				case Data.Tag.LongUnsigned:
					w.WriteValue(data.LongUnsigned.ToString());
					break;
				case Data.Tag.Unsigned:
					w.WriteValue(data.Unsigned.ToString());
					break;
				case Data.Tag.Boolean:
					// bool.ToString gives True or False; lowering it yields true or false, which
					// bool.Parse on the reading side also accepts.
					w.WriteValue(data.Boolean.ToString().ToLower());
					break;
				case Data.Tag.Bcd:
					w.WriteValue(data.Integer.ToString());
					break;
				case Data.Tag.Date:
					// Date, Time and DateTime are written as the hex of their encoded bytes. The
					// reader accepts only 10, 8 and 24 hex digits, so Encode must produce 5, 4 and
					// 12 bytes for the value to read back.
					tempBytes = new List<byte>();
					data.Date.Encode(tempBytes);
					sb = new StringBuilder(tempBytes.Count);
					foreach (byte b in tempBytes)
						sb.AppendFormat(_formatBin, b);
					w.WriteValue(sb.ToString());
					break;
				case Data.Tag.Time:
					tempBytes = new List<byte>();
					data.Time.Encode(tempBytes);
					sb = new StringBuilder(tempBytes.Count);
					foreach (byte b in tempBytes)
						sb.AppendFormat(_formatBin, b);
					w.WriteValue(sb.ToString());
					break;
				case Data.Tag.DateTime:
					tempBytes = new List<byte>();
					data.DateTime.Encode(tempBytes);
					sb = new StringBuilder(tempBytes.Count);
					foreach (byte b in tempBytes)
						sb.AppendFormat(_formatBin, b);
					w.WriteValue(sb.ToString());
					break;
				case Data.Tag.UtcDateTime32:
					// Fourteen decimal digits from year down to second; the reader splits them
					// into two-digit pairs.
					w.WriteValue(data.UtcDateTime32.ToString("yyyyMMddHHmmss"));
					break;
				case Data.Tag.UtcDateTime40:
					// The same fourteen digits followed by the clock status byte as two hex
					// digits, sixteen characters in all.
					w.WriteValue(string.Format("{0:yyyyMMddHHmmss}{1:X2}", data.UtcDateTime40.DateTime, (byte)data.UtcDateTime40.ClockStatus));
					break;
				case Data.Tag.Long40:
					w.WriteValue(data.Long40.ToString());
					break;
				case Data.Tag.Long40Unsigned:
					w.WriteValue(data.Long40Unsigned.ToString());
					break;
			}
			w.WriteEndElement(); 	// close Tag
		}

		/// <summary>
		/// Deserializes given xml into Data
		/// </summary>
		static public Data XmlToData(string xml)
		{
			// Both readers are disposed when the using blocks end, so the returned Data must not
			// depend on them.
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				// With no resolver, external entities or DTD references in the input are not
				// fetched.
				r.XmlResolver = null;
				// Only these three exception types are rewrapped with the reader's current line
				// and position; a CosemException or an XmlException from the reader passes through
				// unchanged.
				try
				{
					Data data = XmlToData(r);
					return data;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		/// <summary>
		/// Reads from the Xml reader and deserializes Data
		/// </summary>
		static public Data XmlToData(XmlReader r)
		{
			// Skips any declaration, comments and whitespace, so the reader sits on the root
			// element whatever its name.
			r.MoveToContent();			// position at the Start Tag content
			string rootTag = r.Name;
			// A self-closing root means no value, so null is returned without reading further.
			if (r.IsEmptyElement)
			{
				return null;
			}
			r.Read();					// position after the Tag
			r.MoveToContent();			// position at the Tag content
			if (r.Name == rootTag && r.NodeType == XmlNodeType.EndElement)
			{
				return null;			// no Value, if same name as for the root and is end element
			}

			// The root's closing tag is left for the caller; this call consumes only the value
			// element inside it.
			return XmlToDataWithoutRoot(r);	// positioned on the Value Tag start or end yet
		}

		/// <summary>
		/// Deserializes Data when reader is positioned at content of the root element which needs to be read
		/// </summary>
		static public Data XmlToDataWithoutRoot(XmlReader r)
		{
			// Try to find Tag value
			Data.Tag tag;
			// The element name alone selects the data type and attributes are ignored; the reader
			// must be on the value element or only whitespace away from it.
			r.MoveToContent();		// position at the Tag content
			// The lookup is case-sensitive, so "u" instead of "U" fails here with XmlException.
			if (!_stringToDataTagDictionary.TryGetValue(r.Name, out tag))
			{
				throw new XmlException(_invalidTagString + " " + r.Name);
			}
			// create a temp data
			Data data = new Data(tag);
			// Depth of the value element. After its content is read, the reader returns to this
			// depth only when it sits on the matching closing tag, which tells the code below
			// whether that tag still needs consuming.
			int rootDepth = r.Depth; // for when Name or Value will not be read

			// check for the empty element
			if (r.IsEmptyElement)
			{
				// For a self-closing element, ReadStartElement consumes the whole element, so the
				// Data keeps exactly what its constructor set up for the tag.
				r.ReadStartElement();
				r.MoveToContent();		// position at the Tag content
			}
			else
			{
				r.ReadStartElement();   // position after the Tag
				r.MoveToContent();		// position at the Tag content

				string stringValue;
				List<byte> tempBytes;
				switch (tag)
				{
					case Data.Tag.Array:
						// Each recursive call consumes one child element and ends on the next
						// content node, so the loop stops at the closing tag of the array or
						// structure.
						while (r.NodeType == XmlNodeType.Element)
							data.Array.Add(XmlToDataWithoutRoot(r)); 		// recursive call
						break;
					case Data.Tag.Structure:
						while (r.NodeType == XmlNodeType.Element)
							data.Structure.Add(XmlToDataWithoutRoot(r));	// recursive call
						break;
					case Data.Tag.BitString:
						// HasValue is false when the element has no text and the reader is on its
						// closing tag, so the entries stay empty. Any character other than '0'
						// reads as 1.
						if (r.HasValue)
						{
							stringValue = r.Value;
							foreach (char c in stringValue)
								data.BitString.Add((byte)(c == '0' ? 0 : 1));
							r.Read();
						}
						break;
					case Data.Tag.OctetString:
						if (r.HasValue)
						{
							stringValue = r.Value;
							if (stringValue.Length % 2 != 0)
								stringValue += ' ';
							// Two hex digits are parsed per byte, so "0AFF" gives 0x0A and then
							// 0xFF.
							for (int i = 0; i < stringValue.Length / 2; i++)
							{
								data.OctetString.Add(byte.Parse(stringValue.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
							}
							r.Read();
						}
						break;
					case Data.Tag.VisibleString:
						data.VisibleString = r.Value;
						r.Read();
						break;
					case Data.Tag.Utf8String:
						data.Utf8String = r.Value;
						r.Read();
						break;
					case Data.Tag.DoubleLong:
						// Parse uses the default integer style, which accepts a leading sign and
						// surrounding whitespace but not hex digits or thousands separators.
						data.DoubleLong = int.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.DoubleLongUnsigned:
						data.DoubleLongUnsigned = uint.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Enum:
						data.Enum = byte.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Float32:
						// float.Parse and Double.Parse use the current culture, as the ToString
						// calls do when writing, so the value reads back correctly when both run
						// under the same culture.
						data.Float32 = float.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Float64:
						data.Float64 = Double.Parse(r.Value);
						r.Read();
						r.MoveToContent();		// position at the Tag content
						break;
					case Data.Tag.Integer:
						data.Integer = sbyte.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Long:
						data.Long = short.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Long64:
						data.Long64 = long.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Long64Unsigned:
						data.Long64Unsigned = ulong.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.LongUnsigned:
						data.LongUnsigned = ushort.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Unsigned:
						data.Unsigned = byte.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Boolean:
						data.Boolean = bool.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Bcd:
						data.Bcd = sbyte.Parse(r.Value);
						r.Read();
						break;
					case Data.Tag.Date:
						stringValue = r.Value;
						// Exactly ten hex digits are required; they become the five bytes that
						// CosemDateFromBytes reads.
						if (stringValue.Length != 10)
							throw new CosemException(string.Format("Invalid Date value {0}", stringValue));
						tempBytes = new List<byte>();
						for (int i = 0; i < stringValue.Length / 2; i++)
						{
							tempBytes.Add(byte.Parse(stringValue.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
						}
						data.Date = CosemDateFromBytes(tempBytes);
						r.Read();
						break;
					case Data.Tag.Time:
						stringValue = r.Value;
						// Eight hex digits give four bytes, which are passed in order to the
						// CosemTime constructor.
						if (stringValue.Length != 8)
							throw new CosemException(string.Format("Invalid Time value {0}", stringValue));
						tempBytes = new List<byte>();
						for (int i = 0; i < stringValue.Length / 2; i++)
						{
							tempBytes.Add(byte.Parse(stringValue.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
						}
						data.Time = new CosemTime(tempBytes[0], tempBytes[1], tempBytes[2], tempBytes[3]);
						r.Read();
						break;
					case Data.Tag.DateTime:
						stringValue = r.Value;
						// Twenty-four hex digits give twelve bytes: 0 to 4 form the date, 5 to 8
						// the time, 9 and 10 a big-endian signed value, and 11 the status.
						if (stringValue.Length != 24)
							throw new CosemException(string.Format("Invalid DateTime value {0}", stringValue));
						tempBytes = new List<byte>();
						for (int i = 0; i < stringValue.Length / 2; i++)
						{
							tempBytes.Add(byte.Parse(stringValue.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
						}
						// The sum of bytes 9 and 10 is cast to short, so 0xFF and 0x88 give 65416,
						// which wraps to -120.
						data.DateTime = new CosemDateTime(
							CosemDateFromBytes(tempBytes),
							new CosemTime(tempBytes[5], tempBytes[6], tempBytes[7], tempBytes[8]),
							(short) ((tempBytes[9] << 8) + tempBytes[10]),
							(CosemDateTime.Status)tempBytes[11]
						);
						r.Read();
						break;
					case Data.Tag.UtcDateTime32:
						stringValue = r.Value;
						// Fourteen characters become seven pairs parsed as decimal, not hex: the
						// first two pairs form the year as first*100+second, followed by month,
						// day, hour, minute and second.
						if (stringValue.Length != 14)
							throw new CosemException(string.Format("Invalid UtcDateTime32 value {0}", stringValue));
						tempBytes = new List<byte>();
						for (int i = 0; i < stringValue.Length / 2; i++)
						{
							// Decimal parse, unlike the hex pairs used elsewhere; an impossible
							// calendar value makes the DateTime constructor throw
							// ArgumentOutOfRangeException, which the string wrapper does not
							// convert.
							tempBytes.Add(byte.Parse(stringValue.Substring(i * 2, 2)));
						}
						data.UtcDateTime32 = new DateTime(tempBytes[0]*100 + tempBytes[1], tempBytes[2], tempBytes[3], tempBytes[4], tempBytes[5], tempBytes[6], DateTimeKind.Utc);
						r.Read();
						break;
					case Data.Tag.UtcDateTime40:
						stringValue = r.Value;
						if (stringValue.Length != 16)
							throw new CosemException(string.Format("Invalid UtcDateTime32 value {0}", stringValue));
						tempBytes = new List<byte>();
						// The loop stops one pair early, so the first seven pairs are decimal and
						// the last pair, the clock status, is parsed as hex at offset 14.
						for (int i = 0; i < stringValue.Length / 2 - 1; i++)
						{
							tempBytes.Add(byte.Parse(stringValue.Substring(i * 2, 2)));
						}
						tempBytes.Add(byte.Parse(stringValue.Substring(14, 2), System.Globalization.NumberStyles.AllowHexSpecifier));
						// Built in the same way as UtcDateTime32, with the eighth byte cast to the
						// status enum.
						data.UtcDateTime40 = new DateTimeAndClockStatus(new DateTime(tempBytes[0] * 100 + tempBytes[1], tempBytes[2], tempBytes[3], tempBytes[4], tempBytes[5], tempBytes[6], DateTimeKind.Utc), (CosemDateTime.Status)tempBytes[7]);
						r.Read();
						break;
					case Data.Tag.Long40:
						data.Long40 = long.Parse(r.Value);
                        r.Read();
                        break;
                    case Data.Tag.Long40Unsigned:
				        data.Long40Unsigned = ulong.Parse(r.Value);
                        r.Read();
                        break;
                }

                // Skips whitespace after the content so that the depth check below sees the next
                // real node.
                r.MoveToContent();
				if (rootDepth == r.Depth)	// see if we need to close the element and skip white spaces
				{
					// Consumes the value's closing tag and moves on to the next sibling or the
					// parent's closing tag, which is where the array loop and the descriptor
					// readers expect the reader to be.
					r.ReadEndElement();
					r.MoveToContent();		// position at the Tag content
				}
			}

			return data;
		}

		/// <summary>
		/// Builds a CosemDate from five bytes in encoded order. When the third byte equals either
		/// of the two listed values, only that byte and the fourth byte, taken as signed, are used.
		/// Otherwise the first two bytes form a big-endian number (0x01 and 0x02 give 258), which
		/// is passed with the third, fourth and fifth bytes.
		/// </summary>
		static CosemDate CosemDateFromBytes(List<byte> bb)
		{
			byte year = bb[2];
			if (year == 0xE1 || year == 0xE2)
			{
				return new CosemDate(year, (sbyte) bb[3]);
			}
			else
			{
				return new CosemDate((ushort) ((bb[0] << 8) + bb[1]), bb[2], bb[3], bb[4]);
			}
		}
		
		#endregion		// Data Xml Serialization/Deserialization

		#region CosemObjectReference Xml Serialization/Deserialization
		/// <summary>
		/// String form that wraps ClassId and InstanceId in a CosemObjectReference element.
		/// </summary>
		static public string CosemObjectReferenceToXml(ObjectDefinition objDef)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagCosemObjectReference);
				CosemObjectReferenceToXml(objDef, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Writes ClassId in decimal and InstanceId as hex of its bytes, so six bytes 0,0,1,0,0,255
		/// give "0000010000FF". Both elements go straight into whatever element the caller has
		/// open, which is how the attribute and method descriptors embed them without a wrapper.
		/// </summary>
		static public void CosemObjectReferenceToXml(ObjectDefinition objDef, XmlTextWriter w)
		{
			w.WriteStartElement(_tagClassId);
			w.WriteValue(objDef.ClassId.ToString());
			w.WriteEndElement();
			w.WriteStartElement(_tagInstanceId);

			StringBuilder sb = new StringBuilder(objDef.InstanceId.Length);
			foreach (byte b in objDef.InstanceId)
				sb.AppendFormat(_formatBin, b);
			w.WriteValue(sb.ToString());

			w.WriteEndElement();
		}

		static public ObjectDefinition XmlToCosemObjectReference(string xml)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					// Moves onto the root so ReadStartElement can check its name; a root with a
					// different name throws XmlException.
					r.MoveToContent();
					r.ReadStartElement(_tagCosemObjectReference);
					ObjectDefinition objDef = XmlToCosemObjectReference(r);
					// After the inner read the reader must be on the root's closing tag, or
					// ReadEndElement throws.
					r.MoveToContent();
					r.ReadEndElement();

					return objDef;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		static public ObjectDefinition XmlToCosemObjectReference(XmlTextReader r)
		{
			r.MoveToContent();			// position at the Tag content
			// ClassId must come first and hold a decimal value that fits ushort; ReadElementString
			// checks the element name and requires text-only content.
			ushort classId = ushort.Parse(r.ReadElementString(_tagClassId));
			r.MoveToContent();			// position at the Tag content
			string instString = r.ReadElementString(_tagInstanceId);
			r.MoveToContent();			// position at the Tag content

			// Exactly six bytes are taken from the first twelve hex digits; any further characters
			// are ignored, and a shorter string makes Substring throw.
			byte []instId = new byte[6];
			for (int i = 0; i < instId.Length; i++)
			{
				instId[i] = byte.Parse(instString.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			}

			return new ObjectDefinition(classId, instId);
		}
		#endregion		// CosemObjectReference Xml Serialization/Deserialization

		#region CosemAttributeDescriptor Xml Serialization/Deserialization

		/// <summary>
		/// Serialize AttributeDescriptor into Xml
		/// </summary>
		static public string CosemAttributeDescriptorToXml(AttributeDescriptor attrDescr)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagCosemAttributeDescriptor);
				CosemAttributeDescriptorToXml(attrDescr, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Writes ClassId, InstanceId and AttributeId as siblings, and the reader expects them in
		/// exactly this order.
		/// </summary>
		static public void CosemAttributeDescriptorToXml(AttributeDescriptor attrDescr, XmlTextWriter w)
		{
			// Object Reference
			CosemObjectReferenceToXml(attrDescr.Object, w);

			// Attribute ID
			w.WriteStartElement(_tagAttributeId);
			w.WriteValue(attrDescr.AttributeId.ToString());
			w.WriteEndElement();
		}

		/// <summary>
		/// Deserialize Xml into AttributeDescriptor
		/// </summary>
		static public AttributeDescriptor XmlToCosemAttributeDescriptor(string xml)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagCosemAttributeDescriptor);
					// The inner reader expects to start just inside the outer element, with
					// ClassId as the next element.
					AttributeDescriptor attrDescr = XmlToCosemAttributeDescriptor(r);
					r.MoveToContent();
					r.ReadEndElement();

					return attrDescr;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		/// <summary>
		/// Depends on XmlToCosemObjectReference leaving the reader on the next element, then reads
		/// AttributeId as sbyte, so the range is -128 to 127.
		/// </summary>
		static public AttributeDescriptor XmlToCosemAttributeDescriptor(XmlTextReader r)
		{
			ObjectDefinition objDef = XmlToCosemObjectReference(r);
			r.MoveToContent();			// position at the Tag content
			sbyte attrId = sbyte.Parse(r.ReadElementString(_tagAttributeId));
			r.MoveToContent();			// position at the Tag content

			return new AttributeDescriptor(objDef, attrId);
		}

		#endregion 	// CosemAttributeDescriptor Xml Serialization/Deserialization

		#region CosemMethodDescriptor Xml Serialization/Deserialization

		/// <summary>
		/// Serialize MethodDescriptor into Xml
		/// </summary>
		static public string CosemMethodDescriptorToXml(MethodDescriptor methodDescr)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagCosemMethodDescriptor);
				CosemMethodDescriptorToXml(methodDescr, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Same layout as the attribute descriptor, with MethodId in place of AttributeId.
		/// </summary>
		static public void CosemMethodDescriptorToXml(MethodDescriptor methodDescr, XmlTextWriter w)
		{
			// Object Reference
			CosemObjectReferenceToXml(methodDescr.Object, w);

			// Method ID
			w.WriteStartElement(_tagMethodId);
			w.WriteValue(methodDescr.MethodId.ToString());
			w.WriteEndElement();
		}

		/// <summary>
		/// Deserialize Xml into MethodDescriptor
		/// </summary>
		static public MethodDescriptor XmlToCosemMethodDescriptor(string xml)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagCosemMethodDescriptor);
					MethodDescriptor methodDescr = XmlToCosemMethodDescriptor(r);
					r.MoveToContent();
					r.ReadEndElement();

					return methodDescr;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		/// <summary>
		/// Same reading order as the attribute reader; MethodId is also parsed as sbyte.
		/// </summary>
		static public MethodDescriptor XmlToCosemMethodDescriptor(XmlTextReader r)
		{
			ObjectDefinition objDef = XmlToCosemObjectReference(r);
			r.MoveToContent();			// position at the Tag content
			sbyte methodId = sbyte.Parse(r.ReadElementString(_tagMethodId));
			r.MoveToContent();			// position at the Tag content

			return new MethodDescriptor(objDef, methodId);
		}

		#endregion	// CosemMethodDescriptor Xml Serialization/Deserialization

		#region Access Selector Descriptors

		#region Selective Access Descriptor

		static public string SelectiveAccessDescriptorToXml(byte accessSelector, Data accessParameters)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagSelectiveAccessDescriptor);
				SelectiveAccessDescriptorToXml(accessSelector, accessParameters, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// A selector of zero writes nothing, so the caller's element stays empty. A non-zero
		/// selector is written in decimal, followed by the parameters wrapped in AccessParameters.
		/// </summary>
		static public void SelectiveAccessDescriptorToXml(byte accessSelector, Data accessParameters, XmlTextWriter w)
		{
			if (accessSelector != 0)
			{
				w.WriteStartElement(_tagAccessSelector);
				w.WriteValue(accessSelector.ToString());
				w.WriteEndElement();

				w.WriteStartElement(_tagAccessParameters);
				DataToXml(accessParameters, w);
				w.WriteEndElement();
			}
		}

		static public void XmlToSelectiveAccessDescriptor(string xml, out byte accessSelector, out Data accessParameters)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagSelectiveAccessDescriptor);
					XmlToSelectiveAccessDescriptor(r, out accessSelector, out accessParameters);
					r.MoveToContent();
					r.ReadEndElement();

					return;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		/// <summary>
		/// Both AccessSelector and AccessParameters are required, in that order; the parameters are
		/// read as a bare value element, the inverse of DataToXml inside AccessParameters.
		/// </summary>
		static public void XmlToSelectiveAccessDescriptor(XmlTextReader r, out byte accessSelector, out Data accessParameters)
		{
			r.MoveToContent();			// position at the Tag content
			accessSelector = byte.Parse(r.ReadElementString(_tagAccessSelector));
			r.MoveToContent();		// position at the Tag content

			r.ReadStartElement(_tagAccessParameters);
			accessParameters = XmlToDataWithoutRoot(r);
			r.MoveToContent();			// position at the Tag content
			r.ReadEndElement();
		}

		#endregion // Selective Access Descriptor

		#region Get Access Descriptor

		/// <summary>
		/// Serializes CosemAttributeDescriptorWithSelector in Xml Format
		/// </summary>
		static public string GetAccessDescriptorToXml(AttributeDescriptorWithSelection cadws)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagGetAccessDescriptor);
				GetAccessDescriptorToXml(cadws, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// The attribute goes inside its own element, and AccessSelection is added only when
		/// HasAccessParameters reports true.
		/// </summary>
		static public void GetAccessDescriptorToXml(AttributeDescriptorWithSelection cadws, XmlTextWriter w)
		{
			w.WriteStartElement(_tagCosemAttributeDescriptor);
			CosemAttributeDescriptorToXml(cadws.Attribute, w);
			w.WriteEndElement();

			if (cadws.HasAccessParameters())
			{
				w.WriteStartElement(_tagAccessSelection);
				SelectiveAccessDescriptorToXml(cadws.AccessSelector, cadws.AccessParameters, w);
				w.WriteEndElement();
			}
		}

		/// <summary>
		/// De-serializes CosemAttributeDescriptorWithSelector from Xml Format
		/// </summary>
		static public AttributeDescriptorWithSelection XmlToGetAccessDescriptor(string xml)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagGetAccessDescriptor);
					AttributeDescriptorWithSelection attr = XmlToGetAccessDescriptor(r);
					r.MoveToContent();
					r.ReadEndElement();

					return attr;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		static public AttributeDescriptorWithSelection XmlToGetAccessDescriptor(XmlTextReader r)
		{
			r.MoveToContent();			// position at the Tag content
			r.ReadStartElement(_tagCosemAttributeDescriptor);
			AttributeDescriptor cad = XmlToCosemAttributeDescriptor(r);
			r.MoveToContent();			// position at the Tag content
			r.ReadEndElement();

			// Defaults kept when no AccessSelection follows: selector zero and a DontCare value.
			byte accessSelector = 0;
			Data accessParameters = new Data(Data.Tag.DontCare);
			r.MoveToContent();			// position at the Tag content
			// Any element after the attribute descriptor is taken to be AccessSelection; one with
			// a different name makes ReadStartElement throw instead of being skipped.
			if (r.NodeType == XmlNodeType.Element)
			{
				r.ReadStartElement(_tagAccessSelection);
				XmlToSelectiveAccessDescriptor(r, out accessSelector, out accessParameters);
				r.MoveToContent();			// position at the Tag content
				r.ReadEndElement();
			}

			return new AttributeDescriptorWithSelection(cad, accessSelector, accessParameters);
		}

		#endregion 	// GetAccessDescriptor

		#region Set Access Descriptor

		/// <summary>
		/// Serializes CosemAttributeDescriptorWithSelector, Value in Xml Format
		/// </summary>
		static public string SetAccessDescriptorToXml(AttributeDescriptorWithSelection cadws, Data value)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagSetAccessDescriptor);
				SetAccessDescriptorToXml(cadws, value, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		static public void SetAccessDescriptorToXml(AttributeDescriptorWithSelection cadws, Data value, XmlTextWriter w)
		{
			w.WriteStartElement(_tagCosemAttributeDescriptor);
			CosemAttributeDescriptorToXml(cadws.Attribute, w);
			w.WriteEndElement();

			// Unlike the Get form, the selection is written whenever the selector is non-zero,
			// whatever HasAccessParameters would report.
			if (cadws.AccessSelector != 0)
			{
				w.WriteStartElement(_tagAccessSelection);
				SelectiveAccessDescriptorToXml(cadws.AccessSelector, cadws.AccessParameters, w);
				w.WriteEndElement();
			}

			// Value is always written, and the reader requires it.
			w.WriteStartElement(_tagValue);
			DataToXml(value, w);
			w.WriteEndElement();
		}

		/// <summary>
		/// De-serializes CosemAttributeDescriptorWithSelector, Value from Xml Format
		/// </summary>
		static public void XmlToSetAccessDescriptor(string xml, out AttributeDescriptorWithSelection cadws, out Data value)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagSetAccessDescriptor);
					XmlToSetAccessDescriptor(r, out cadws, out value);
					r.MoveToContent();
					r.ReadEndElement();

					return;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		static public void XmlToSetAccessDescriptor(XmlTextReader r, out AttributeDescriptorWithSelection cadws, out Data value)
		{
			byte accessSelector;
			Data accessParameters;

			r.MoveToContent();			// position at the Tag content
			r.ReadStartElement(_tagCosemAttributeDescriptor);
			AttributeDescriptor cad = XmlToCosemAttributeDescriptor(r);
			r.MoveToContent();			// position at the Tag content
			r.ReadEndElement();

			r.MoveToContent();			// position at the Tag content
			// Here the name is checked, so when there is no selection the code falls through to
			// the one-argument constructor without consuming anything.
			if (r.NodeType == XmlNodeType.Element && r.Name == _tagAccessSelection)
			{
				r.ReadStartElement(_tagAccessSelection);
				XmlToSelectiveAccessDescriptor(r, out accessSelector, out accessParameters);
				cadws = new AttributeDescriptorWithSelection(cad, accessSelector, accessParameters);
				r.MoveToContent();			// position at the Tag content
				r.ReadEndElement();
			}
			else
			{
				cadws = new AttributeDescriptorWithSelection(cad);
			}

			r.MoveToContent();			// position at the Tag content
			// The Value element is mandatory; if it is missing, ReadStartElement throws
			// XmlException.
			r.ReadStartElement(_tagValue);
			value = XmlToDataWithoutRoot(r);
			r.MoveToContent();			// position at the Tag content
			r.ReadEndElement();
		}

		#endregion 	// SetAccessDescriptor

		#region ActionAccessDescriptor

		static public string ActionAccessDescriptorToXml(MethodDescriptor methodDescr, Data invParams)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagActionAccessDescriptor);
				ActionAccessDescriptorToXml(methodDescr, invParams, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		/// <summary>
		/// A null invParams leaves out the MethodInvocationParameters element entirely.
		/// </summary>
		static public void ActionAccessDescriptorToXml(MethodDescriptor methodDescr, Data invParams, XmlTextWriter w)
		{
			w.WriteStartElement(_tagCosemMethodDescriptor);
			CosemMethodDescriptorToXml(methodDescr, w);
			w.WriteEndElement();

			// Method Invocation parameters
			if (invParams != null)
			{
				w.WriteStartElement(_tagMethodInvocationParameters);
				DataToXml(invParams, w);
				w.WriteEndElement();
			}
		}

		static public void XmlToActionAccessDescriptor(string xml, out MethodDescriptor methodDescr, out Data invParams)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagActionAccessDescriptor);
					XmlToActionAccessDescriptor(r, out methodDescr, out invParams);
					r.MoveToContent();
					r.ReadEndElement();

					return;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		static public void XmlToActionAccessDescriptor(XmlTextReader r, out MethodDescriptor methodDescr, out Data invParams)
		{
			r.MoveToContent();			// position at the Tag content
			r.ReadStartElement(_tagCosemMethodDescriptor);
			methodDescr = XmlToCosemMethodDescriptor(r);
			r.MoveToContent();			// position at the Tag content
			r.ReadEndElement();

			r.MoveToContent();			// position at the Tag content
			// Only an element with exactly this name is consumed; otherwise the parameters default
			// to new Data() and the reader does not move.
			if (r.NodeType == XmlNodeType.Element && r.Name == _tagMethodInvocationParameters)
			{
				r.ReadStartElement(_tagMethodInvocationParameters);
				invParams = XmlToDataWithoutRoot(r) ?? new Data();  // Invocation Param is NULL, by default it will be Null DataType replace it with NullData
				r.MoveToContent();			// position at the Tag content
				r.ReadEndElement();
			}
			else
			{
				invParams = new Data();
			}
		}

		#endregion 	// ActionAccessDescriptor

		#endregion	// Access Selector Descriptors

		#region GetData Result

		/// <summary>
		/// Serializes GetDataResult in Xml Format
		/// </summary>
		static public string GetDataResultToXml(GetDataResult getDataResult)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlTextWriter w = new XmlTextWriter(sw))
			{
				w.Formatting = Formatting.Indented;
				w.WriteStartElement(_tagGetDataResult);
				GetDataResultToXml(getDataResult, w);
				w.WriteEndElement();

				return sw.ToString();
			}
		}

		static public void GetDataResultToXml(GetDataResult getDataResult, XmlTextWriter w)
		{
			// Only a successful result carries a value; any other result writes just the enum
			// member name that ToString gives.
			if (getDataResult.Result == DataAccessResult.Success)
			{
				w.WriteStartElement(_tagValue);
				DataToXml(getDataResult.Value, w);
				w.WriteEndElement();
			}
			else
			{
				w.WriteStartElement(_tagResult);
				w.WriteValue(getDataResult.Result.ToString());
				w.WriteEndElement();
			}
		}

		/// <summary>
		/// De-serializes GetDataResult from Xml Format
		/// </summary>
		static public GetDataResult XmlToGetDataResult(string xml)
		{
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader r = new XmlTextReader(sr))
			{
				r.XmlResolver = null;
				try
				{
					r.MoveToContent();
					r.ReadStartElement(_tagGetDataResult);
					GetDataResult res = XmlToGetDataResult(r);
					r.MoveToContent();
					r.ReadEndElement();

					return res;
				}
				catch (ArgumentNullException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (FormatException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
				catch (OverflowException ex) { throw new XmlException(ex.Message, ex, r.LineNumber, r.LinePosition); }
			}
		}

		static public GetDataResult XmlToGetDataResult(XmlTextReader r)
		{
			// Starts as Success, so a Value element on its own yields a successful result.
			GetDataResult res = new GetDataResult(DataAccessResult.Success);
			r.MoveToContent();			// position at the Tag content
			// The element name decides the branch. Anything other than Value is read as Result,
			// and ReadElementString throws if the name is not Result either.
			if (r.Name == _tagValue)
			{
				r.ReadStartElement(_tagValue);
				res.Value = XmlToDataWithoutRoot(r);
				r.MoveToContent();			// position at the Tag content
				r.ReadEndElement();
			}
			else
			{
				// Enum.Parse ignores case and also accepts numeric strings; an unknown name raises
				// ArgumentException, which the string wrapper does not convert to XmlException.
				res.Result = (DataAccessResult)Enum.Parse(typeof(DataAccessResult), r.ReadElementString(_tagResult), true);
			}

			return res;
		}

		#endregion 	// GetDataResult
	}
}
