using System.Xml.Serialization;
namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// A capture object definition is a triplet of an AttributeDescriptor and a ushort DataIndex which embeds an index into the attribute that designates a sub part of that attribute.
	/// </summary>
	/// <remarks>
	/// This class is used e.g. to describe the profile generic capture objects that can be present in the capture_objects attribute of a profile generic.
	/// </remarks>
	[Serializable()]
	public struct CaptureObjectDefinition : IEquatable<CaptureObjectDefinition>, IComparable, IComparable<CaptureObjectDefinition> {
		/// <summary>
		/// Equality, hashing and ordering use Attribute first and then DataIndex.
		/// </summary>
		public AttributeDescriptor Attribute;
		public ushort DataIndex;

		/// <param name="attribute">Attribute Desciptor</param>
		public CaptureObjectDefinition(AttributeDescriptor attribute) {
			this.Attribute = attribute;
			// DataIndex defaults to 0 in every constructor that does not take it.
			this.DataIndex = 0;
		}
		/// <param name="attribute">Attribute Descriptor</param>
		/// <param name="dataIndex">Attribute Data Index</param>
		public CaptureObjectDefinition(AttributeDescriptor attribute, ushort dataIndex) {
			this.Attribute = attribute;
			this.DataIndex = dataIndex;
		}
		/// <param name="classId">Class Id as expected according to the interface class of the object</param>
		/// <param name="instanceId">Logical name of the object</param>
		/// <param name="attributeId">Attribute Id, expected to be valid according to interface class of the object</param>
		public CaptureObjectDefinition(ushort classId, byte[] instanceId, sbyte attributeId) {
			this.Attribute = new AttributeDescriptor(classId, instanceId, attributeId);
			this.DataIndex = 0;
		}
		/// <param name="classId">Class Id as expected according to the interface class of the object</param>
		/// <param name="instanceId">Logical name of the object</param>
		/// <param name="attributeId">Attribute Id, expected to be valid according to interface class of the object</param>
		/// <param name="dataIndex">Attribute data index</param>
		public CaptureObjectDefinition(ushort classId, byte[] instanceId, sbyte attributeId, ushort dataIndex) {
			this.Attribute = new AttributeDescriptor(classId, instanceId, attributeId);
			this.DataIndex = dataIndex;
		}

		#region ToString()
		public override string ToString() {
			return ToString(0);
		}
		public string ToString(int level) {
			string indent = new String('\t', level);

			return string.Format(CultureInfo.InvariantCulture, "{0}{1}[{2}]", indent, Attribute, DataIndex);
		}
		#endregion
		public Data ToData() {
			// This is the AttributeDescriptor structure with a fourth long-unsigned element for
			// DataIndex. IsCaptureObjectDefinition checks the same order.
			Data data = new Data(Data.Tag.Structure) {
				Structure = {
					new Data(Data.Tag.LongUnsigned),
					new Data(Data.Tag.OctetString),
					new Data(Data.Tag.Integer),
					new Data(Data.Tag.LongUnsigned)
				}
			};
			data.Structure[0].LongUnsigned = Attribute.Object.ClassId;
			data.Structure[1].OctetString.AddRange(Attribute.Object.InstanceId);
			data.Structure[2].Integer = Attribute.AttributeId;
			data.Structure[3].LongUnsigned = DataIndex;
			return data;
		}

		/// <summary>
		/// The shape is not validated, so check it first with IsCaptureObjectDefinition. A short
		/// structure makes indexing throw, and an octet string that is not 6 bytes long throws
		/// CosemException.
		/// </summary>
		public static CaptureObjectDefinition FromData(Data data) {
			return new CaptureObjectDefinition(
				data.Structure[0].LongUnsigned,
				data.Structure[1].OctetString.ToArray(),
				data.Structure[2].Integer,
				data.Structure[3].LongUnsigned
			);
		}

		/// <summary>
		/// Count == 4 is tested before any element is indexed. Element 1's tag is tested before its
		/// OctetString length is read.
		/// </summary>
		public static bool IsCaptureObjectDefinition(Data data) {
			return
				data.CosemTag == Data.Tag.Structure && data.Structure.Count == 4 &&
				data.Structure[0].CosemTag == Data.Tag.LongUnsigned &&
				data.Structure[1].CosemTag == Data.Tag.OctetString &&
				data.Structure[2].CosemTag == Data.Tag.Integer && 
				data.Structure[1].OctetString.Count == 6 && 
				data.Structure[3].CosemTag == Data.Tag.LongUnsigned;
		}
		#region IEquatable & Co
		public bool Equals(CaptureObjectDefinition other) {
			if (!Attribute.Equals(other.Attribute)) {
				return false;
			}
			if (!DataIndex.Equals(other.DataIndex)) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// XOR of the attribute hash and the index hash uses exactly the fields that Equals
		/// compares.
		/// </summary>
		public override int GetHashCode() {
			return Attribute.GetHashCode() ^ DataIndex.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (!(obj is CaptureObjectDefinition)) {
				return false;
			}
			return Equals((CaptureObjectDefinition) obj);
		}
		public static bool operator==(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return a.Equals(b);
		}
		public static bool operator!=(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return !a.Equals(b);
		}
		public int CompareTo(object obj) {
			return CompareTo((CaptureObjectDefinition) obj);
		}
		/// <summary>
		/// Capture objects sort by attribute descriptor first. DataIndex only orders entries of the
		/// same attribute.
		/// </summary>
		public int CompareTo(CaptureObjectDefinition other) {
			int cmp;
			cmp = Attribute.CompareTo(other.Attribute);
			if (cmp != 0) {
				return cmp;
			}
			cmp = DataIndex.CompareTo(other.DataIndex);
			if (cmp != 0) {
				return cmp;
			}
			return 0;
		}
		public static bool operator<(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return a.CompareTo(b) < 0;
		}
		public static bool operator>(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return a.CompareTo(b) > 0;
		}
		public static bool operator<=(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return a.CompareTo(b) <= 0;
		}
		public static bool operator>=(CaptureObjectDefinition a, CaptureObjectDefinition b) {
			return a.CompareTo(b) >= 0;
		}
		#endregion
	}
}
