namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Globalization;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	/// <summary>
	/// An object definition is a ClassId / LogicalName pair, uniquely identifying an object in a server.
	/// </summary>
	/// <remarks>
	/// Together with the <see cref="SelraNix.LogicalName"/> struct, the ObjectDefinition struct forms the first part of an AttributeDescriptor.
	/// </remarks>
	[Serializable()]
	public struct ObjectDefinition : IEquatable<ObjectDefinition>, IComparable, IComparable<ObjectDefinition>, System.Xml.Serialization.IXmlSerializable {
		/// <summary>
		/// Bits 0–15 hold the class id and bits 16–63 hold instance bytes 0–5, with byte 0 lowest.
		/// For example, class 3 with 1.0.1.8.0.255 gives 0xFF00080100010003.
		/// </summary>
		public ulong PackedObjectDefinition;
		/// <summary>
		/// Empty is the all-zero value, which ToString prints as "-".
		/// </summary>
		public static readonly ObjectDefinition Empty = new ObjectDefinition();

		/// <summary>
		/// Gets/sets the ClassId of the object.
		/// </summary>
		public ushort ClassId {
			get {
				return (ushort) (PackedObjectDefinition & 0xFFFF);
			}
			set {
				// Only the low 16 bits are replaced, so the instance id is kept.
				PackedObjectDefinition = (PackedObjectDefinition & ~((ulong) 0xFFFF)) | value;
			}
		}

		/// <summary>
		/// Gets/sets the InstanceId of the object.
		/// </summary>
		/// <remarks>
		/// Throws an SelraNix.CosemException if the byte array length isn't equal to 6.
		/// </remarks>
		public byte[] InstanceId {
			get {
				return new byte[] {
					(byte) ((PackedObjectDefinition >> 16) & 0xff),
					(byte) ((PackedObjectDefinition >> 24) & 0xff),
					(byte) ((PackedObjectDefinition >> 32) & 0xff),
					(byte) ((PackedObjectDefinition >> 40) & 0xff),
					(byte) ((PackedObjectDefinition >> 48) & 0xff),
					(byte) ((PackedObjectDefinition >> 56) & 0xff),
				};
			}
			set {
				if (value.Length != LogicalName.LENGTH) {
					throw new CosemException("Invalid InstanceId value");
				}
				// The class id bits are kept and all instance bits are cleared before the new
				// bytes are ORed in.
				PackedObjectDefinition &= 0xFFFF;
				PackedObjectDefinition |= ((ulong) value[0]) << 16;
				PackedObjectDefinition |= ((ulong) value[1]) << 24;
				PackedObjectDefinition |= ((ulong) value[2]) << 32;
				PackedObjectDefinition |= ((ulong) value[3]) << 40;
				PackedObjectDefinition |= ((ulong) value[4]) << 48;
				PackedObjectDefinition |= ((ulong) value[5]) << 56;
			}
		}

		/// <summary>
		/// Gets/sets the Instance ID as a packed ulong.
		/// </summary>
		public ulong PackedInstanceId {
			get {
				return PackedObjectDefinition >> 16;
			}
			set {
				// The shift drops any bits of value above bit 47, so only 48 bits are stored.
				PackedObjectDefinition = (PackedObjectDefinition & 0xFFFF) | (value << 16);
			}
		}

		/// <summary>
		/// Instantiates a new ObjectDefinition from a previously packed object definition value.
		/// </summary>
		public ObjectDefinition(ulong packedObjectDefinition) {
			this.PackedObjectDefinition = packedObjectDefinition;
		}
		/// <summary>
		/// Instantiates a new ObjectDefinition.
		/// </summary>
		/// <param name="classId">Class id</param>
		/// <param name="instanceId">Byte array with length 6</param>
		/// <exception cref="SelraNix.CosemException">Thrown if the byte array's length isn't equal to 6</exception>
		public ObjectDefinition(ushort classId, byte[] instanceId): this() {
			// Each setter keeps the other's bits, so the order of these two assignments does not
			// matter.
			ClassId = classId;
			InstanceId = instanceId;
		}

		/// <summary>
		/// Instantiates a new ObjectDefinition.
		/// </summary>
		/// <param name="classId">Class id</param>
		/// <param name="packedInstanceId">Packed representation of InstanceId</param>
		public ObjectDefinition(ushort classId, ulong packedInstanceId) : this() {
			PackedInstanceId = packedInstanceId;
			ClassId = classId;
		}

		#region ToString()
		public override string ToString() {
			return ToString(0);
		}
		public string ToString(int level) {
			string indent = new String('\t', level);
			if (PackedObjectDefinition == 0) {
				return indent + "-";
			}

			// PackedInstanceId is at most 48 bits here, so the LogicalName range check cannot
			// throw.
			LogicalName instanceId = new LogicalName(PackedInstanceId);
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}", indent, ClassId, instanceId);
		}
		#endregion
		public Data ToData() {
			Data data = new Data(Data.Tag.Structure) {
				Structure = {
					new Data(Data.Tag.LongUnsigned),
					new Data(Data.Tag.OctetString)
				}
			};
			data.Structure[0].LongUnsigned = ClassId;
			data.Structure[1].OctetString.AddRange(InstanceId);
			return data;
		}

		public static ObjectDefinition FromData(Data data) {
			return new ObjectDefinition(
				data.Structure[0].LongUnsigned,
				data.Structure[1].OctetString.ToArray()
			);
		}

		public static bool IsObjectDefinition(Data data) {
			return
				data.CosemTag == Data.Tag.Structure && data.Structure.Count == 2 &&
				data.Structure[0].CosemTag == Data.Tag.LongUnsigned &&
				data.Structure[1].CosemTag == Data.Tag.OctetString && data.Structure[1].OctetString.Count == 6;
		}
		#region IEquatable & Co
		public bool Equals(ObjectDefinition other) {
			return PackedObjectDefinition.Equals(other.PackedObjectDefinition);
		}
		public override int GetHashCode() {
			return PackedObjectDefinition.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (!(obj is ObjectDefinition)) {
				return false;
			}
			return Equals((ObjectDefinition) obj);
		}
		public static bool operator==(ObjectDefinition a, ObjectDefinition b) {
			return a.Equals(b);
		}
		public static bool operator!=(ObjectDefinition a, ObjectDefinition b) {
			return !a.Equals(b);
		}
		public int CompareTo(object obj) {
			return CompareTo((ObjectDefinition) obj);
		}
		/// <summary>
		/// Comparing the packed value makes instance byte 5 the most significant and the class id
		/// the least. Objects therefore group by instance id from its last byte down, and the class
		/// id only breaks ties.
		/// </summary>
		public int CompareTo(ObjectDefinition other) {
			return PackedObjectDefinition.CompareTo(other.PackedObjectDefinition);
		}
		public static bool operator<(ObjectDefinition a, ObjectDefinition b) {
			return a.CompareTo(b) < 0;
		}
		public static bool operator>(ObjectDefinition a, ObjectDefinition b) {
			return a.CompareTo(b) > 0;
		}
		public static bool operator<=(ObjectDefinition a, ObjectDefinition b) {
			return a.CompareTo(b) <= 0;
		}
		public static bool operator>=(ObjectDefinition a, ObjectDefinition b) {
			return a.CompareTo(b) >= 0;
		}
		#endregion
		#region XmlSerializable
		/// <summary>
		/// XML serialization support function, unused.
		/// </summary>
		public XmlSchema GetSchema() {
			return null;
		}
		/// <summary>
		/// Deserialization of ObjectDefinition struct from an Xml stream.
		/// </summary>
		public void ReadXml(XmlReader reader) {
			// On an empty element, the reader moves past it and the fields keep their current
			// values.
			bool isEmpty = reader.IsEmptyElement;
			reader.Read();
			if (isEmpty) {
				return;
			}

			// ReadString advances the reader, and the loop stops at the inner ObjectDefinition end
			// tag.
			while (reader.Read()) {
				if (reader.Name == "ObjectDefinition" && reader.NodeType == XmlNodeType.EndElement) {
					break;	// end of current element
				}
				if (reader.NodeType == XmlNodeType.Element) {
					switch(reader.Name) {
					case "ClassId":
						ClassId = ushort.Parse(reader.ReadString());
						break;
					case "InstanceId":
						// Commas and spaces both separate the bytes. A count other than 6 reaches
						// the InstanceId setter, which throws CosemException.
						string[] instanceIdStr = reader.ReadString().Split(new char[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
						byte[] instanceId = new byte[instanceIdStr.Length];
						
						for (int i = 0; i < instanceIdStr.Length; i++) {
							instanceId[i] = byte.Parse(instanceIdStr[i]);
						}
						InstanceId = instanceId;
						break;
					}
				}
			}
			// WriteXml nests an ObjectDefinition element inside the element the serializer opens.
			// This first call consumes the inner end tag the loop stopped on, and the next
			// consumes the outer one.
			reader.ReadEndElement();
			reader.ReadEndElement();
		}
		/// <summary>
		/// Serialization of ObjectDefinition struct to an Xml stream.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			writer.WriteStartElement("ObjectDefinition");
			writer.WriteStartElement("ClassId");
			writer.WriteValue((int) ClassId);
			writer.WriteEndElement();
			writer.WriteStartElement("InstanceId");
			StringBuilder builder = new StringBuilder();
			foreach (byte b in InstanceId) {
				// Each byte is followed by ", ", and the trailing pair is cut afterwards. For
				// example, the output is "1, 0, 1, 8, 0, 255", which ReadXml splits back apart.
				builder.Append(b.ToString() + ", ");
			}
			if (builder.Length > 0) {
				builder.Length -= 2;
			}
			writer.WriteValue(builder.ToString());
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
		#endregion
	}
}
