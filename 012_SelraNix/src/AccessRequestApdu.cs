/*
 * Holds one access request APDU and converts it to and from A-XDR bytes, written either into a
 * List<byte> or a Stream. Encode writes the type byte, the 32-bit invoke id and priority, an
 * optional date-time announced by a 0x0C or 0x00 byte, and then two counted lists: request
 * specifications and data values. The two InternalDecode overloads read the same layout without
 * the type byte and rebuild the object through the four-argument constructor. The List and Stream
 * paths produce identical bytes, so a layout change must be made in all four methods.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
	/// <summary>
	/// Access request. APDU Tag
	/// </summary>
	public class AccessRequestApdu:CosemApdu
	{
		#region Fields
		/// <summary>
		/// Invoke id.
		/// </summary>
		public LongInvokeIdAndPriority LongInvokeIdAndPriority;

		/// <summary>
		/// Datetime.
		/// </summary>
		public CosemDateTime? DateTime;

		/// <summary>
		/// List of request specification <see cref="AccessRequestSpecification"/>.
		/// </summary>
		public List<AccessRequestSpecification> RequestSpecification;

		/// <summary>
		/// List of <see cref="Data"/>.
		/// </summary>
		public List<Data> Values;
		#endregion

		#region Properties
		/// <inheritdoc/>
		public override ApduType Type
		{
			// Encode writes this enum value, cast to a byte, as the first octet of the APDU.
			get { return ApduType.AccessRequest; }
		}
		#endregion
	
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="longInvokeIdAndPriority">Invoke id.</param>
		/// <param name="dateTime">Datetime.</param>
		public AccessRequestApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, CosemDateTime? dateTime)
			: this(longInvokeIdAndPriority, dateTime, new List<AccessRequestSpecification>(), new List<Data>())
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="longInvokeIdAndPriority">Long invoke id and priority.</param>
		/// <param name="dateTime">Datetime.</param>
		/// <param name="requestSpecification">List of <see cref="AccessRequestSpecification"/>List of request specification.</param>
		/// <param name="values">List of <see cref="Data"/>.</param>
		public AccessRequestApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, CosemDateTime? dateTime, List<AccessRequestSpecification> requestSpecification, List<Data> values)
		{
			// The lists are stored by reference, not copied, so later changes made through the
			// caller's lists show up in what Encode writes. The two-argument constructor passes
			// empty lists so that Encode never meets null.
			LongInvokeIdAndPriority = longInvokeIdAndPriority;
			DateTime = dateTime;
			RequestSpecification = requestSpecification;
			Values = values;
		}
		#endregion

		#region Methods
		/// <inheritdoc/>
		public override void Encode(List<byte> buf)
		{
			AxdrHelper.EncodeUInt8((byte)Type, buf);
			// Only the packed Value of the invoke id goes on the wire, as a 32-bit field.
			AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, buf);
			//
			// DateTime 
			//
			AxdrHelper.EncodeUInt8(DateTime != null ? (byte)0xC : (byte)0x0, buf);
			// The byte just written is 0x0C when a date-time follows and 0 when none does.
			// InternalDecode accepts only these two values.
			if (DateTime != null)
			{
				DateTime.Value.Encode(buf);
			}
			//
			// RequestSpecification
			//
			AxdrHelper.EncodeLength(RequestSpecification.Count, buf);
			// Each list is written as its count followed by its elements in order, so an empty
			// list writes only the count. CodeOptions is handed down to every element.
			foreach (var c in RequestSpecification)
			{
				c.Encode(buf, CodeOptions);
			}
			//
			// Values
			//
			AxdrHelper.EncodeLength(Values.Count, buf);
			foreach (var v in Values)
			{
				v.Encode(buf, CodeOptions);
			}
		}

		/// <inheritdoc/>
		public override void Encode(Stream stream)
		{
			AxdrHelper.EncodeUInt8((byte)Type, stream);
			AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, stream);
			//
			// DateTime 
			//
			AxdrHelper.EncodeUInt8(DateTime != null ? (byte)0xC : (byte)0x0, stream);
			if (DateTime != null)
			{
				DateTime.Value.Encode(stream);
			}
			//
			// RequestSpecification
			//
			AxdrHelper.EncodeLength(RequestSpecification.Count, stream);
			foreach (var c in RequestSpecification)
			{
				c.Encode(stream, CodeOptions);
			}
			//
			// Values
			//
			AxdrHelper.EncodeLength(Values.Count, stream);
			foreach (var v in Values)
			{
				v.Encode(stream, CodeOptions);
			}
		}

		/// <summary>
		/// Reads from the octet after the type byte: the invoke id, the date-time length, then the
		/// two counted lists, in the order Encode wrote them. A length other than 0 or 0x0C throws
		/// CosemException. Nothing is caught here, so any exception a nested decoder raises reaches
		/// the caller.
		/// </summary>
		internal static AccessRequestApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			uint invokeId = AxdrHelper.DecodeUInt32(ref en);
			CosemDateTime? dateTime = null;
			byte dateTimeLen = AxdrHelper.DecodeUInt8(ref en);
			if (dateTimeLen == 0)
			{
				//
				// No dateTime.
				//
			}
			else if (dateTimeLen == 0x0C)
			{
				dateTime = CosemDateTime.Decode(ref en);
			}
			else
			{
				throw new CosemException("Invalid DateTime length");
			}
			//
			// RequestSpecification
			//
			int requestSpecLen = AxdrHelper.DecodeLength(ref en);
			List<AccessRequestSpecification> requestSpecification = new List<AccessRequestSpecification>();
			// The count just read drives the loop. A count of 0 gives an empty list rather than
			// null, which matches what the constructors provide.
			for (int k = 0; k < requestSpecLen; k++)
			{
				requestSpecification.Add(AccessRequestSpecification.Decode(ref en));
			}
			//
			// Values
			//
			int valuesLen = AxdrHelper.DecodeLength(ref en);
			List<Data> values = new List<Data>();
			for (int k = 0; k < valuesLen; k++)
			{
				values.Add(Data.Decode(ref en));
			}
			// The raw uint is wrapped back into a LongInvokeIdAndPriority, mirroring the Value
			// that Encode wrote.
			return new AccessRequestApdu(new LongInvokeIdAndPriority(invokeId), dateTime, requestSpecification, values);
		}
		
		/// <summary>
		/// Stream twin of the enumerator overload, with the same order and the same length check.
		/// </summary>
		internal static AccessRequestApdu InternalDecode(Stream stream)
		{
			uint invokeId = AxdrHelper.DecodeUInt32(stream);
			CosemDateTime? dateTime = null;
			byte dateTimeLen = AxdrHelper.DecodeUInt8(stream);
			if (dateTimeLen == 0)
			{
				//
				// No dateTime.
				//
			}
			else if (dateTimeLen == 0x0C)
			{
				dateTime = CosemDateTime.Decode(stream);
			}
			else
			{
				throw new CosemException("Invalid DateTime length");
			}
			//
			// RequestSpecification
			//
			int requestSpecLen = AxdrHelper.DecodeLength(stream);
			List<AccessRequestSpecification> requestSpecification = new List<AccessRequestSpecification>();
			for (int k = 0; k < requestSpecLen; k++)
			{
				requestSpecification.Add(AccessRequestSpecification.Decode(stream));
			}
			//
			// Values
			//
			int valuesLen = AxdrHelper.DecodeLength(stream);
			List<Data> values = new List<Data>();
			for (int k = 0; k < valuesLen; k++)
			{
				values.Add(Data.Decode(stream));
			}
			return new AccessRequestApdu(new LongInvokeIdAndPriority(invokeId), dateTime, requestSpecification, values);
		}

		/// <inheritdoc/>
		public override string ToString(int level)
		{
			// Builds an indented, brace-delimited dump. Nested elements are printed at level + 2
			// so they sit one tab inside the inner braces, and the date-time line is left out when
			// it is null.
			string padding = new string('\t', level);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(padding);
			sb.Append(Type);
			sb.AppendLine();
			sb.Append(padding);
			sb.AppendLine("{");
			sb.Append(padding);
			sb.Append("\tLongInvoke id = ");
			sb.Append(LongInvokeIdAndPriority);
			sb.AppendLine();
			if (DateTime != null)
			{
				sb.Append(padding);
				sb.Append("\tDateTime = ");
				sb.Append(DateTime);
				sb.AppendLine();
			}
			sb.Append(padding);
			sb.Append("\tRequestSpecification (count = ");
			sb.Append(RequestSpecification.Count);
			sb.AppendLine(")");
			sb.Append(padding);
			sb.AppendLine("\t{");
			foreach (AccessRequestSpecification i in RequestSpecification)
			{
				sb.AppendLine(i.ToString(level + 2));
			}
			sb.Append(padding);
			sb.AppendLine("\t}");
			sb.Append(padding);
			sb.Append("\tValues (count = ");
			sb.Append(Values.Count);
			sb.AppendLine(")");
			sb.Append(padding);
			sb.AppendLine("\t{");
			foreach (Data i in Values)
			{
				sb.AppendLine(i.ToString(level + 2));
			}
			sb.Append(padding);
			sb.AppendLine("\t}");
			sb.Append(padding);
			sb.Append("}");
			return sb.ToString();
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Combines the base hash with the invoke id's hash only. The date-time and both lists
			// do not affect the result.
			return base.GetHashCode() ^ LongInvokeIdAndPriority.GetHashCode();
		}
		#endregion
	}
}
