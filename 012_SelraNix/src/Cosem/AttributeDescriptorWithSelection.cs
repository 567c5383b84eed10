namespace SelraNix {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Globalization;

	/// <summary>
	/// This structure embeds an attribute descriptor that indicates a specific attribute of a specific object, per the COSEM standard, plus an optional access selector and associated access parameters to indicate which element or range of element to select from the attribute.
	/// </summary>
	/// <remarks>
	/// This struct is used where range accesses exist in the requirements.
	/// </remarks>
	public struct AttributeDescriptorWithSelection {
		/// <summary>
		/// The attribute to operate on.
		/// </summary>
		public AttributeDescriptor Attribute;
		/// <summary>
		/// An access selector to use in the context of the attribute, and subject to the interface class specification.
		/// </summary>
		public byte AccessSelector;	// 0 = no selector
		/// <summary>
		/// A parameter to the access selector, subject to the interface class specification.
		/// </summary>
		public Data AccessParameters;

		/// <summary>
		/// Constructs a new AttributedDescriptorWithSelection.
		/// </summary>
		/// <param name="attribute">Attribute Descriptor that specifies the attribute subject to the access.</param>
		public AttributeDescriptorWithSelection(AttributeDescriptor attribute) {
			this.Attribute = attribute;
			this.AccessSelector = 0;
			// DontCare marks "no parameters". HasAccessParameters treats it the same as a zero
			// selector.
			this.AccessParameters = new Data(Data.Tag.DontCare);
		}
		/// <summary>
		/// Constructs a new AttributedDescriptorWithSelection.
		/// </summary>
		/// <param name="attribute">Attribute Descriptor that specifies the attribute subject to the access.</param>
		/// <param name="accessSelector">A valid selector for the interface class of the attribute.</param>
		/// <param name="accessParameters">A valid data instance with the contents specified in the interface class for the data type and used access selector</param>
		public AttributeDescriptorWithSelection(AttributeDescriptor attribute, byte accessSelector, Data accessParameters) {
			this.Attribute = attribute;
			this.AccessSelector = accessSelector;
			this.AccessParameters = accessParameters;
		}
		/// <summary>
		/// Indicates whether this AttributeDescriptorWithSelection has any access selector information.
		/// </summary>
		/// <returns>
		/// If this method returns true, access parameters should be encoded. If it returns false, they should not
		/// </returns>
		public bool HasAccessParameters() {
			// All three conditions must hold. A nonzero selector with DontCare parameters, or real
			// parameters with selector 0, still counts as having none. The null check covers
			// default(AttributeDescriptorWithSelection), whose AccessParameters is null.
			return AccessParameters != null && AccessParameters.CosemTag != Data.Tag.DontCare && AccessSelector != 0;
		}
		
		#region ToString()
		public override string ToString() {
			return ToString(0);
		}
		public string ToString(int level) {
			string indent = new String('\t', level);
			if (HasAccessParameters()) {
				// Argument 4 is the newline. The parameters are printed one indent level deeper,
				// inside braces below the attribute line.
				return string.Format(CultureInfo.InvariantCulture, "{0}Attribute = {1}{4}{0}{{{4}{0}\tAccess selector = {2}{4}{3}{4}{0}}}", indent, Attribute, AccessSelector, AccessParameters.ToString(level+1), System.Environment.NewLine);
			}
			return String.Format(CultureInfo.InvariantCulture, "{0}Attribute = {1} No access selector", indent, Attribute);
		}
		#endregion

		#region Decode and Encode
		public void Encode(List<byte> buf) {
			Encode(buf, Data.CodeOptions.None);
		}
		/// <summary>
		/// Layout: the 9-byte attribute descriptor, then a boolean flag, then the selector byte and
		/// the encoded parameters only when the flag is true. Decode reads in this same order.
		/// </summary>
		public void Encode(List<byte> buf, Data.CodeOptions codeOptions) {
			Attribute.Encode(buf);
			// The flag and the following block test the same condition. A mismatch would leave the
			// flag disagreeing with what follows it.
			AxdrHelper.EncodeBool(HasAccessParameters(), buf);
			if (HasAccessParameters()) {
				AxdrHelper.EncodeUInt8(AccessSelector, buf);
				AccessParameters.Encode(buf, codeOptions);
			}
		}
		public void Encode(Stream stream) {
			Encode(stream, Data.CodeOptions.None);
		}
		public void Encode(Stream stream, Data.CodeOptions codeOptions) {
			Attribute.Encode(stream);
			AxdrHelper.EncodeBool(HasAccessParameters(), stream);
			if (HasAccessParameters()) {
				AxdrHelper.EncodeUInt8(AccessSelector, stream);
				AccessParameters.Encode(stream, codeOptions);
			}
		}
		public static AttributeDescriptorWithSelection Decode(ref List<byte>.Enumerator en) {
			AttributeDescriptor attr = AttributeDescriptor.Decode(ref en);
			// A false flag yields selector 0 and DontCare, so encoding the result again writes the
			// flag as false.
			if (!AxdrHelper.DecodeBool(ref en)) {
				return new AttributeDescriptorWithSelection(attr);
			}
			// A selector of 0 decoded here makes HasAccessParameters false. Encoding the result
			// again drops the parameters that were read.
			byte accessSelector = AxdrHelper.DecodeUInt8(ref en);
			Data accessParameters = Data.Decode(ref en);
			return new AttributeDescriptorWithSelection(attr, accessSelector, accessParameters);
		}
		public static AttributeDescriptorWithSelection Decode(Stream stream) {
			AttributeDescriptor attr = AttributeDescriptor.Decode(stream);
			if (!AxdrHelper.DecodeBool(stream)) {
				return new AttributeDescriptorWithSelection(attr);
			}
			byte accessSelector = AxdrHelper.DecodeUInt8(stream);
			Data accessParameters = Data.Decode(stream);
			return new AttributeDescriptorWithSelection(attr, accessSelector, accessParameters);
		}
		#endregion Decode and Encode
	}
}
