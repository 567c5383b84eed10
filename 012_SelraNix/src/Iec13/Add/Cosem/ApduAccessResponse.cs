using System;
using System.Collections.Generic;
using System.Text;

// COSEM access response apdu class.

namespace SelraNix
{
  /// <summary>
  /// Represents AccessResponse apdu class.
  /// </summary>
  public class AccessResponseApdu : CosemApdu
  {
    /// <summary>
    /// The invoke id and priority class instance.
    /// </summary>
    public LongInvokeIdAndPriority LongInvokeIdAndPriority;

    /// <summary>
    /// The date and time.
    /// </summary>
    public CosemDateTime? DateTime;

    /// <summary>
    /// Null and empty are distinct here. Null is encoded as a false presence flag with nothing
    /// after it. An empty list is encoded as a true flag followed by a zero count. Decoding
    /// restores whichever form was sent.
    /// </summary>
    public List<AccessRequestSpecification> RequestSpecification;

    /// <summary>
    /// The response values.
    /// </summary>
    public List<Data> Values;

    /// <summary>
    /// Unlike RequestSpecification, this list and Values always carry a count on the wire. Decoding
    /// therefore always yields non-null lists for both, even when the count is zero.
    /// </summary>
    public List<AccessResponseSpecification> ResponseSpecification;

    public override ApduType Type
    {
        get { return ApduType.AccessResponse; }
     }

    /// <summary>
    /// Delegates with no date-time, so the encoded length byte is 0. RequestSpecification stays
    /// null and the value and response lists start empty.
    /// </summary>
    public AccessResponseApdu(LongInvokeIdAndPriority longInvokeIdAndPriority)
      : this(longInvokeIdAndPriority, null)
    {
        LongInvokeIdAndPriority = longInvokeIdAndPriority;
    }

    /// <summary>
    /// Creates new instance of AccessResponseApdu class.
    /// </summary>
    /// <param name="longInvokeIdAndPriority">The long invoke id and priority instance.</param>
    /// <param name="dateTime">The date and time class.</param>
    public AccessResponseApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, CosemDateTime? dateTime)
      : this(longInvokeIdAndPriority, dateTime, null, new List<Data>(), new List<AccessResponseSpecification>())
    {
    }

    /// <summary>
    /// Creates new instance of AccessResponseApdu class.
    /// </summary>
    /// <param name="longInvokeIdAndPriority">The long invoke id and priority instance.</param>
    /// <param name="dateTime">The date and time class.</param>
    /// <param name="values">The response values.</param>
    /// <param name="responseSpecification">The response specification.</param>
    public AccessResponseApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, CosemDateTime? dateTime, List<Data> values, List<AccessResponseSpecification> responseSpecification)
      : this(longInvokeIdAndPriority, dateTime, null, values, responseSpecification)
    {
    }

    /// <summary>
    /// Creates new instance of AccessResponseApdu class.
    /// </summary>
    /// <param name="longInvokeIdAndPriority">The long invoke id and priority instance.</param>
    /// <param name="dateTime">The date and time class.</param>
    /// <param name="requestSpecification">The request specification.</param>
    /// <param name="values">The response values.</param>
    /// <param name="responseSpecification">The response specification.</param>
    public AccessResponseApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, CosemDateTime? dateTime, List<AccessRequestSpecification> requestSpecification,
        List<Data> values, List<AccessResponseSpecification> responseSpecification)
    {
      // The lists are kept by reference, not copied, so later changes to the caller's lists show
      // up in Encode, ToString and Equals.
      LongInvokeIdAndPriority = longInvokeIdAndPriority;
      DateTime = dateTime;
      RequestSpecification = requestSpecification;
      Values = values;
      ResponseSpecification = responseSpecification;
    }

    /// <summary>
    /// Encodes the apdu.
    /// </summary>
    /// <param name="buf">The buffer to encode to.</param>
    public override void Encode(List<byte> buf)
    {
      AxdrHelper.EncodeUInt8((byte)Type, buf);
      AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, buf);
      // Only 0 (absent) or 12 may be written, because InternalDecode throws on any other length
      // byte.
      AxdrHelper.EncodeUInt8((byte)((DateTime == null) ? 0 : 12), buf);
      if (DateTime != null)
        DateTime.Value.Encode(buf);

      // The flag must precede the optional list so the decoder knows whether a count follows.
      AxdrHelper.EncodeBool(RequestSpecification != null, buf);
      if (RequestSpecification != null)
      {
          AxdrHelper.EncodeLength(RequestSpecification.Count, buf);
          foreach (AccessRequestSpecification t in RequestSpecification)
              t.Encode(buf, CodeOptions);
      }

      // A zero count is still written for an empty list; the decoder always reads one here.
      AxdrHelper.EncodeLength(Values.Count, buf);
      foreach (Data d in Values)
        d.Encode(buf, CodeOptions);

      AxdrHelper.EncodeLength(ResponseSpecification.Count, buf);
      foreach (AccessResponseSpecification t in ResponseSpecification)
          t.Encode(buf);
    }

    /// <summary>
    /// Encodes the apdu.
    /// </summary>
    /// <param name="stream">The stream to encode to.</param>
    public override void Encode(System.IO.Stream stream)
    {
      AxdrHelper.EncodeUInt8((byte)Type, stream);
      AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, stream);
      AxdrHelper.EncodeUInt8((byte)((DateTime == null) ? 0 : 12), stream);
      if (DateTime != null)
        DateTime.Value.Encode(stream);

      AxdrHelper.EncodeBool(RequestSpecification != null, stream);
      if (RequestSpecification != null)
      {
          AxdrHelper.EncodeLength(RequestSpecification.Count, stream);
          foreach (AccessRequestSpecification t in RequestSpecification)
              t.Encode(stream, CodeOptions);
      }

      AxdrHelper.EncodeLength(Values.Count, stream);
      foreach (Data d in Values)
        d.Encode(stream, CodeOptions);

      AxdrHelper.EncodeLength(ResponseSpecification.Count, stream);
      foreach (AccessResponseSpecification t in ResponseSpecification)
          t.Encode(stream);
    }

    /// <summary>
    /// Decodes the apdu from byte buffer.
    /// </summary>
    /// <param name="en">The byte buffer enumerator.</param>
    /// <returns>The decoded apdu.</returns>
    internal static AccessResponseApdu InternalDecode(ref List<byte>.Enumerator en)
    {
      // CosemApdu.Decode has already consumed the type tag, so reading starts at the invoke id.
      uint longInvokeIdAndPriority = AxdrHelper.DecodeUInt32(ref en);
      CosemDateTime? dateTime = null;
      switch (AxdrHelper.DecodeUInt8(ref en))
      {
        case 0:
          break;

        case 12:
          dateTime = CosemDateTime.Decode(ref en);
          break;

        // Any other length aborts with CosemException, which TryDecode turns into null.
        default:
          throw new CosemException("Invalid DateTime length");
      }

      // Stays null when the presence flag is false, preserving the null-versus-empty distinction
      // made by Encode.
      List<AccessRequestSpecification> requestSpecification = null;
      if (AxdrHelper.DecodeBool(ref en))
      {
          int size = AxdrHelper.DecodeLength(ref en);
          requestSpecification = new List<AccessRequestSpecification>();
          for (int k = 0; k < size; ++k)
              requestSpecification.Add(AccessRequestSpecification.Decode(ref en));
      }

      int count = AxdrHelper.DecodeLength(ref en);
      List<Data> values = new List<Data>();
      for (int k = 0; k < count; ++k)
          values.Add(Data.Decode(ref en));

      int size2 = AxdrHelper.DecodeLength(ref en);
      List<AccessResponseSpecification> responseSpecification = new List<AccessResponseSpecification>();
      for (int k = 0; k < size2; ++k)
          responseSpecification.Add(AccessResponseSpecification.Decode(ref en));

      return new AccessResponseApdu(new LongInvokeIdAndPriority(longInvokeIdAndPriority), dateTime, requestSpecification,
        values, responseSpecification);
    }

    /// <summary>
    /// Decodes the apdu from input stream.
    /// </summary>
    /// <param name="stream">The stream to decode from.</param>
    /// <returns>The decoded apdu.</returns>
    internal static AccessResponseApdu InternalDecode(System.IO.Stream stream)
    {
      // Must stay field-for-field identical to the enumerator overload. Decode(byte[]) and
      // Decode(List<byte>) reach different overloads and should yield equal APDUs.
      uint longInvokeIdAndPriority = AxdrHelper.DecodeUInt32(stream);
      CosemDateTime? dateTime = null;
      switch (AxdrHelper.DecodeUInt8(stream))
      {
        case 0:
          break;

        case 12:
          dateTime = CosemDateTime.Decode(stream);
          break;

        default:
          throw new CosemException("Invalid DateTime length");
      }

      List<AccessRequestSpecification> requestSpecification = null;
      if (AxdrHelper.DecodeBool(stream))
      {
          int size = AxdrHelper.DecodeLength(stream);
          requestSpecification = new List<AccessRequestSpecification>();
          for (int k = 0; k < size; ++k)
              requestSpecification.Add(AccessRequestSpecification.Decode(stream));
      }

      int count = AxdrHelper.DecodeLength(stream);
      List<Data> values = new List<Data>();
      for (int k = 0; k < count; ++k)
        values.Add(Data.Decode(stream));

      int size2 = AxdrHelper.DecodeLength(stream);
      List<AccessResponseSpecification> responseSpecification = new List<AccessResponseSpecification>();
      for (int k = 0; k < size2; ++k)
          responseSpecification.Add(AccessResponseSpecification.Decode(stream));

      return new AccessResponseApdu(new LongInvokeIdAndPriority(longInvokeIdAndPriority), dateTime, requestSpecification,
          values, responseSpecification);
    }

    /// <summary>
    /// Returns a String that represents the current object.
    /// </summary>
    /// <param name="level">The indent level.</param>
    /// <returns>A String that represents the current object.</returns>
    public override string ToString(int level)
    {
      string indent = new String('\t', level);
      StringBuilder sb = new StringBuilder();
      sb.Append(indent);
      sb.Append(Type);
      sb.AppendLine();
      sb.Append(indent);
      sb.AppendLine("{");
      sb.Append(indent);
      sb.Append("\tLongInvoke id = ");
      sb.Append(LongInvokeIdAndPriority);
      sb.AppendLine();
      if (DateTime != null)
      {
        sb.Append(indent);
        sb.Append("\tDateTime = ");
        sb.Append(DateTime.Value);
        sb.AppendLine();
      }
      if (RequestSpecification != null)
      {
        sb.Append(indent);
        sb.Append("\tRequestSpecification (count = ");
        sb.Append(RequestSpecification.Count);
        sb.AppendLine(")");
        sb.Append(indent);
        sb.AppendLine("\t{");
        foreach (AccessRequestSpecification t in RequestSpecification)
            sb.AppendLine(t.ToString(level + 2));
        sb.Append(indent);
        sb.AppendLine("\t}");
      }
      sb.Append(indent);
      sb.Append("\tValues (count = ");
      sb.Append(Values.Count);
      sb.AppendLine(")");
      sb.Append(indent);
      sb.AppendLine("\t{");
      foreach (Data d in Values)
        sb.AppendLine(d.ToString(level + 2));
      sb.Append(indent);
      sb.AppendLine("\t}");
      sb.Append(indent);
      sb.Append("\tResponseSpecification (count = ");
      sb.Append(ResponseSpecification.Count);
      sb.AppendLine(")");
      sb.Append(indent);
      sb.AppendLine("\t{");
      foreach (AccessResponseSpecification t in ResponseSpecification)
          sb.AppendLine(t.ToString(level + 2));
      sb.Append(indent);
      sb.AppendLine("\t}");
      sb.Append(indent);
      sb.Append("}");
      return sb.ToString();
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>The hashCode of the current object.</returns>
    public override int GetHashCode()
    {
      // Only the type, block flag, with-list count and invoke id feed the hash. APDUs that differ
      // only in date-time or list contents share a hash value.
      return base.GetHashCode() ^ LongInvokeIdAndPriority.GetHashCode();
    }
  }
}
