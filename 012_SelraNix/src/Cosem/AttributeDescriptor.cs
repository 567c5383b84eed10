/*
 * Identifies one attribute of a server object by pairing an ObjectDefinition (class id plus
 * six-byte logical name) with a signed 8-bit attribute id, and converts it between three forms.
 * The Encode overloads write the fields in a fixed order, and the Decode overloads read them back
 * in that same order: class id, six instance bytes, attribute id. ToData and FromData map it to a
 * three-element Data structure. IsAttributeDescriptor checks that shape before FromData is used.
 * Equality, hashing and ordering compare the packed object value first and the attribute id
 * second.
 */
using System.Xml.Serialization;
namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Globalization;

	/// <summary>
	/// An Attribute Descriptor embeds the object definition, a class id and instance id, with a 8-bit attribute ID.
	/// </summary>
	[Serializable()]
	public struct AttributeDescriptor : IEquatable<AttributeDescriptor>, IComparable, IComparable<AttributeDescriptor> {
		public ObjectDefinition Object;
		public sbyte AttributeId;

		/// <summary>
		/// Instantiates a new AttributeDescriptor.
		/// </summary>
		/// <param name="objectDefinition">Object definition</param>
		/// <param name="attributeId">8-bit attribute id</param>
		public AttributeDescriptor(ObjectDefinition objectDefinition, sbyte attributeId) {
			this.Object = objectDefinition;
			this.AttributeId = attributeId;
		}
		/// <summary>
		/// Instantiates a new AttributeDescriptor.
		/// </summary>
		/// <param name="packedObjectDefinition">Packed object definition</param>
		/// <param name="attributeId">8-bit attribute id</param>
		public AttributeDescriptor(ulong packedObjectDefinition, sbyte attributeId) : this() {
			// The class id comes from the low 16 bits of the packed value and the instance bytes
			// from the bits above, so 0x0000000000010008 gives class 8 with first instance byte 1.
			this.Object = new ObjectDefinition(packedObjectDefinition);
			this.AttributeId = attributeId;
		}
		/// <summary>
		/// Instantiates a new AttributeDescriptor.
		/// </summary>
		/// <param name="classId">Class id expected to be correct according to the interface class of the object</param>
		/// <param name="instanceId">Logical name of the object, existance of object can't be guaranteed.</param>
		/// <param name="attributeId">Attribute id expected to be correct according to the interface class of the object</param>
		public AttributeDescriptor(ushort classId, byte[] instanceId, sbyte attributeId) : this() {
			// ObjectDefinition throws CosemException unless instanceId has exactly six bytes, so
			// FromData fails here on an octet string of any other length.
			this.Object = new ObjectDefinition(classId, instanceId);
			this.AttributeId = attributeId;
		}

		#region ToString()
		public override string ToString() {
			return ToString(0);
		}
		public string ToString(int level) {
			string indent = new String('\t', level);
			// Only the object part is tested, so a descriptor with an empty object prints "-"
			// whatever its attribute id is.
			if (Object.PackedObjectDefinition == 0) {
				return indent + "-";
			}

			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}", indent, Object, AttributeId);
		}
		#endregion
		#region Decode and Encode
		/// <summary>
		/// Appends to buf instead of replacing its contents, so several descriptors can be written
		/// back to back into one list; the Stream overload writes the identical layout.
		/// </summary>
		public void Encode(List<byte> buf) {
			AxdrHelper.EncodeUInt16(Object.ClassId, buf);
			foreach (byte b in Object.InstanceId) {
				AxdrHelper.EncodeUInt8(b, buf);
			}
			AxdrHelper.EncodeInt8(AttributeId, buf);
		}
		public void Encode(Stream stream) {
			AxdrHelper.EncodeUInt16(Object.ClassId, stream);
			foreach (byte b in Object.InstanceId) {
				AxdrHelper.EncodeUInt8(b, stream);
			}
			AxdrHelper.EncodeInt8(AttributeId, stream);
		}
		public byte[] Encode() {
			List<byte> buf = new List<byte>();
			Encode(buf);
			return buf.ToArray();
		}
		/// <summary>
		/// The enumerator is a struct, so it is passed by ref. That way the caller's position moves
		/// past the attribute id, and the next field, such as the selection flag read by
		/// AttributeDescriptorWithSelection.Decode, is read from the right place.
		/// </summary>
		public static AttributeDescriptor Decode(ref List<byte>.Enumerator en) {
			ushort classId = AxdrHelper.DecodeUInt16(ref en);
			byte[] instanceId = new byte[6];
			for (int i = 0; i < instanceId.Length; i++) {
				instanceId[i] = AxdrHelper.DecodeUInt8(ref en);
			}
			sbyte attributeId = AxdrHelper.DecodeInt8(ref en);
			return new AttributeDescriptor(classId, instanceId, attributeId);
		}
		public static AttributeDescriptor Decode(Stream stream) {
			ushort classId = AxdrHelper.DecodeUInt16(stream);
			byte[] instanceId = new byte[6];
			for (int i = 0; i < instanceId.Length; i++) {
				instanceId[i] = AxdrHelper.DecodeUInt8(stream);
			}
			sbyte attributeId = AxdrHelper.DecodeInt8(stream);
			return new AttributeDescriptor(classId, instanceId, attributeId);

		}
		/// <summary>
		/// Copies the input into a list so the ref overload can walk it; any bytes after the
		/// descriptor are ignored.
		/// </summary>
		public static AttributeDescriptor Decode(IEnumerable<byte> bytes) {
			List<byte> buf = new List<byte>(bytes);
			List<byte>.Enumerator en = buf.GetEnumerator();
			return Decode(ref en);
		}
		#endregion Decode and Encode
		public Data ToData() {
			Data data = new Data(Data.Tag.Structure) {
				Structure = {
					new Data(Data.Tag.LongUnsigned),
					new Data(Data.Tag.OctetString),
					new Data(Data.Tag.Integer)
				}
			};
			data.Structure[0].LongUnsigned = Object.ClassId;
			data.Structure[1].OctetString.AddRange(Object.InstanceId);
			data.Structure[2].Integer = AttributeId;
			return data;
		}

		/// <summary>
		/// Does no shape check of its own; callers use IsAttributeDescriptor first to confirm three
		/// elements with the expected tags and a six-byte octet string.
		/// </summary>
		public static AttributeDescriptor FromData(Data data) {
			return new AttributeDescriptor(
				data.Structure[0].LongUnsigned,
				data.Structure[1].OctetString.ToArray(),
				data.Structure[2].Integer
			);
		}

		public static bool IsAttributeDescriptor(Data data) {
			return
				data.CosemTag == Data.Tag.Structure && data.Structure.Count == 3 &&
				data.Structure[0].CosemTag == Data.Tag.LongUnsigned &&
				data.Structure[1].CosemTag == Data.Tag.OctetString &&
				data.Structure[2].CosemTag == Data.Tag.Integer && data.Structure[1].OctetString.Count == 6;
		}
		#region IEquatable & Co
		public bool Equals(AttributeDescriptor other) {
			if (!Object.Equals(other.Object)) {
				return false;
			}
			if (!AttributeId.Equals(other.AttributeId)) {
				return false;
			}
			return true;
		}
		public override int GetHashCode() {
			return Object.GetHashCode() ^ AttributeId.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (!(obj is AttributeDescriptor)) {
				return false;
			}
			return Equals((AttributeDescriptor) obj);
		}
		public static bool operator==(AttributeDescriptor a, AttributeDescriptor b) {
			return a.Equals(b);
		}
		public static bool operator!=(AttributeDescriptor a, AttributeDescriptor b) {
			return !a.Equals(b);
		}
		public int CompareTo(object obj) {
			return CompareTo((AttributeDescriptor) obj);
		}
		/// <summary>
		/// Orders by the packed object value, where the class id sits in the low 16 bits and the
		/// last instance byte in the top byte, so the instance id dominates: class 100 with last
		/// byte 0 sorts before class 1 with last byte 1. The attribute id then breaks ties as a
		/// signed value, so -1 sorts before 0.
		/// </summary>
		public int CompareTo(AttributeDescriptor other) {
			int cmp;
			cmp = Object.CompareTo(other.Object);
			if (cmp != 0) {
				return cmp;
			}
			cmp = AttributeId.CompareTo(other.AttributeId);
			if (cmp != 0) {
				return cmp;
			}
			return 0;
		}
		public static bool operator<(AttributeDescriptor a, AttributeDescriptor b) {
			return a.CompareTo(b) < 0;
		}
		public static bool operator>(AttributeDescriptor a, AttributeDescriptor b) {
			return a.CompareTo(b) > 0;
		}
		public static bool operator<=(AttributeDescriptor a, AttributeDescriptor b) {
			return a.CompareTo(b) <= 0;
		}
		public static bool operator>=(AttributeDescriptor a, AttributeDescriptor b) {
			return a.CompareTo(b) >= 0;
		}
		#endregion
	}
}
