/*
 * Identifies one method of a server object by pairing an ObjectDefinition with a signed 8-bit
 * method id. Encode writes the class id, the six instance bytes and the method id in that order,
 * and Decode reads them back in the same order. ToData and FromData map it to a three-element Data
 * structure. Equality, hashing and ordering compare the packed object value first and the method
 * id second.
 */
using System.Xml.Serialization;
namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Globalization;

	/// <summary>
	/// A Method Descriptor is similar to an <see cref="SelraNix.AttributeDescriptor"/>, but embeds a method id instead.
	/// </summary>
	/// <remarks>
	/// Method descriptors are used in the signalization of method invocations.
	/// </remarks>
	[Serializable()]
	public struct MethodDescriptor : IEquatable<MethodDescriptor>, IComparable, IComparable<MethodDescriptor> {
		/// <summary>
		/// Class id and instance id share one packed ulong; a default descriptor packs to zero and
		/// prints as "-".
		/// </summary>
		public ObjectDefinition Object;
		public sbyte MethodId;
		

		/// <summary>
		/// Instantiates a new MethodDescriptor.
		/// </summary>
		/// <param name="objectDefinition">Object Definition</param>
		/// <param name="methodId">8-bit method Id</param>
		public MethodDescriptor(ObjectDefinition objectDefinition, sbyte methodId) {
			this.Object = objectDefinition;
			this.MethodId = methodId;
		}
		/// <summary>
		/// Instantiates a new MethodDescriptor.
		/// </summary>
		/// <param name="packedObjectDefinition">Packed object definition</param>
		/// <param name="methodId">8-bit method Id</param>
		public MethodDescriptor(ulong packedObjectDefinition, sbyte methodId) : this() {
			this.Object = new ObjectDefinition(packedObjectDefinition);
			this.MethodId = methodId;
		}
		/// <summary>
		/// Instantiates a new MethodDescriptor.
		/// </summary>
		/// <param name="classId">Class Id as expected according to the interface class of the object</param>
		/// <param name="instanceId">Logical name of the object</param>
		/// <param name="methodId">Method Id, expected to be valid according to interface class of the object</param>
		public MethodDescriptor(ushort classId, byte[] instanceId, sbyte methodId) : this() {
			// Throws CosemException from ObjectDefinition when instanceId is not six bytes long;
			// Decode always supplies six, but FromData passes whatever the octet string holds.
			this.Object = new ObjectDefinition(classId, instanceId);
			this.MethodId = methodId;
		}

		#region ToString()
		public override string ToString() {
			return ToString(0);
		}
		public string ToString(int level) {
			string indent = new String('\t', level);
			if (Object.PackedObjectDefinition == 0) {
				return indent + "-";
			}

			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}", indent, Object, MethodId);
		}
		#endregion
		#region Decode and Encode
		/// <summary>
		/// InstanceId builds a fresh six-byte array from the packed value on each read, and no
		/// length is written before those bytes. This is why Decode must read exactly six of them
		/// back.
		/// </summary>
		public void Encode(List<byte> buf) {
			AxdrHelper.EncodeUInt16(Object.ClassId, buf);
			foreach (byte b in Object.InstanceId) {
				AxdrHelper.EncodeUInt8(b, buf);
			}
			AxdrHelper.EncodeInt8(MethodId, buf);
		}
		public void Encode(Stream stream) {
			AxdrHelper.EncodeUInt16(Object.ClassId, stream);
			foreach (byte b in Object.InstanceId) {
				AxdrHelper.EncodeUInt8(b, stream);
			}
			AxdrHelper.EncodeInt8(MethodId, stream);
		}
		/// <summary>
		/// Leaves the by-ref enumerator positioned just after the method id, so the caller can go
		/// on decoding whatever follows in the same buffer.
		/// </summary>
		public static MethodDescriptor Decode(ref List<byte>.Enumerator en) {
			ushort classId = AxdrHelper.DecodeUInt16(ref en);
			byte[] instanceId = new byte[6];
			for (int i = 0; i < instanceId.Length; i++) {
				instanceId[i] = AxdrHelper.DecodeUInt8(ref en);
			}
			sbyte methodId = AxdrHelper.DecodeInt8(ref en);
			return new MethodDescriptor(classId, instanceId, methodId);
		}
		public static MethodDescriptor Decode(Stream stream) {
			ushort classId = AxdrHelper.DecodeUInt16(stream);
			byte[] instanceId = new byte[6];
			for (int i = 0; i < instanceId.Length; i++) {
				instanceId[i] = AxdrHelper.DecodeUInt8(stream);
			}
			sbyte methodId = AxdrHelper.DecodeInt8(stream);
			return new MethodDescriptor(classId, instanceId, methodId);
		}
		#endregion Decode and Encode
		/// <summary>
		/// Builds {long-unsigned class id, octet-string instance id, integer method id}, the shape
		/// IsMethodDescriptor accepts.
		/// </summary>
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
			data.Structure[2].Integer = MethodId;
			return data;
		}

		public static MethodDescriptor FromData(Data data) {
			return new MethodDescriptor(
				data.Structure[0].LongUnsigned,
				data.Structure[1].OctetString.ToArray(),
				data.Structure[2].Integer
			);
		}

		/// <summary>
		/// Checks the same shape as IsAttributeDescriptor, so one Data value passes both tests; the
		/// surrounding context decides which descriptor it means.
		/// </summary>
		public static bool IsMethodDescriptor(Data data) {
			return
				data.CosemTag == Data.Tag.Structure && data.Structure.Count == 3 &&
				data.Structure[0].CosemTag == Data.Tag.LongUnsigned &&
				data.Structure[1].CosemTag == Data.Tag.OctetString &&
				data.Structure[2].CosemTag == Data.Tag.Integer && data.Structure[1].OctetString.Count == 6;
		}
		#region IEquatable & Co
		public bool Equals(MethodDescriptor other) {
			if (!Object.Equals(other.Object)) {
				return false;
			}
			if (!MethodId.Equals(other.MethodId)) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// XOR of the two hashes keeps equal descriptors at equal hashes, matching Equals.
		/// </summary>
		public override int GetHashCode() {
			return Object.GetHashCode() ^ MethodId.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (!(obj is MethodDescriptor)) {
				return false;
			}
			return Equals((MethodDescriptor) obj);
		}
		public static bool operator==(MethodDescriptor a, MethodDescriptor b) {
			return a.Equals(b);
		}
		public static bool operator!=(MethodDescriptor a, MethodDescriptor b) {
			return !a.Equals(b);
		}
		/// <summary>
		/// Unboxes directly, so a non-null argument that is not a MethodDescriptor throws
		/// InvalidCastException instead of returning an ordering.
		/// </summary>
		public int CompareTo(object obj) {
			return CompareTo((MethodDescriptor) obj);
		}
		/// <summary>
		/// Packed object order puts the instance id ahead of the class id. The method id then
		/// compares as signed, so a method id of -128 sorts before 1.
		/// </summary>
		public int CompareTo(MethodDescriptor other) {
			int cmp;
			cmp = Object.CompareTo(other.Object);
			if (cmp != 0) {
				return cmp;
			}
			cmp = MethodId.CompareTo(other.MethodId);
			if (cmp != 0) {
				return cmp;
			}
			return 0;
		}
		public static bool operator<(MethodDescriptor a, MethodDescriptor b) {
			return a.CompareTo(b) < 0;
		}
		public static bool operator>(MethodDescriptor a, MethodDescriptor b) {
			return a.CompareTo(b) > 0;
		}
		public static bool operator<=(MethodDescriptor a, MethodDescriptor b) {
			return a.CompareTo(b) <= 0;
		}
		public static bool operator>=(MethodDescriptor a, MethodDescriptor b) {
			return a.CompareTo(b) >= 0;
		}
		#endregion
	}
}
