using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelraNix
{
  /// <summary>
  /// Represents base apdu class. Contains static members to decode apdu.
  /// </summary>
  [Serializable]
  public abstract class CosemApdu : IFormattable
  {
    /// <summary>
    /// Gets or sets the encoding options
    /// </summary>
    public Data.CodeOptions CodeOptions { get; set; }

    /// <summary>
    /// Gets the apdu type.
    /// </summary>
    public abstract ApduType Type { get; }

    /// <summary>
    /// Encodes this Apdu object.
    /// </summary>
    /// <param name="buf">The array of bytes to encode apdu to.</param>
    public abstract void Encode(List<byte> buf);

    /// <summary>
    /// Encodes this apdu object.
    /// </summary>
    /// <param name="stream">The stream to encode apdu to.</param>
    public abstract void Encode(Stream stream);

    /// <summary>
    /// Decodes apdu from specified byte enumerator.
    /// </summary>
    /// <param name="en">The byte enumerator to decode apdu from.</param>
    /// <returns>The instance of decoded Apdu object.</returns>
    public static CosemApdu Decode(ref List<byte>.Enumerator en)
    {
      // The first byte is the type tag, and the chosen InternalDecode reads the rest. Any byte
      // casts to ApduType, including values with no named member; those fall through to the
      // default case. This switch and the stream overload must list the same cases, or the two
      // input forms will accept different APDUs.
      ApduType apduType = (ApduType)AxdrHelper.DecodeUInt8(ref en);
      switch (apduType)
      {
        case ApduType.ReadRequest:
          return ReadRequestApdu.InternalDecode(ref en);

        case ApduType.WriteRequest:
          return WriteRequestApdu.InternalDecode(ref en);

        case ApduType.UnconfirmedWriteRequest:
          return UnconfirmedWriteRequestApdu.InternalDecode(ref en);

        case ApduType.InformationReportRequest:
          return InformationReportRequestApdu.InternalDecode(ref en);

        case ApduType.ReadResponse:
          return ReadResponseApdu.InternalDecode(ref en);

        case ApduType.WriteResponse:
          return WriteResponseApdu.InternalDecode(ref en);

        case ApduType.DataNotification:
          return DataNotificationApdu.InternalDecode(ref en);

        case ApduType.GetRequest:
          return GetRequestApdu.InternalDecode(ref en);

        case ApduType.SetRequest:
          return SetRequestApdu.InternalDecode(ref en);

        case ApduType.EventNotificationRequest:
          return EventNotificationRequestApdu.InternalDecode(ref en);

        case ApduType.ActionRequest:
          return ActionRequestApdu.InternalDecode(ref en);

        case ApduType.GetResponse:
          return GetResponseApdu.InternalDecode(ref en);

        case ApduType.SetResponse:
          return SetResponseApdu.InternalDecode(ref en);

        case ApduType.ActionResponse:
          return ActionResponseApdu.InternalDecode(ref en);

        case ApduType.GloInitiateRequest:
          {
            // Ciphered Glo and Ded bodies are not decoded further here. The message bytes are kept
            // as read and handed to the wrapper type.
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloInitiateRequestApdu(apdu);
          }

        case ApduType.GloReadRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloReadRequestApdu(apdu);
          }

        case ApduType.GloWriteRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloWriteRequestApdu(apdu);
          }

        case ApduType.GloInitiateResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloInitiateResponseApdu(apdu);
          }

        case ApduType.GloReadResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloReadResponseApdu(apdu);
          }

        case ApduType.GloWriteResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloWriteResponseApdu(apdu);
          }

        case ApduType.GloConfirmedServiceError:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloConfirmedServiceErrorApdu(apdu);
          }

        case ApduType.GloUnconfirmedWriteRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloUnconfirmedWriteRequestApdu(apdu);
          }

        case ApduType.GloInformationReportRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloInformationReportRequestApdu(apdu);
          }

        case ApduType.GloGetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloGetRequestApdu(apdu);
          }

        case ApduType.GloSetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloSetRequestApdu(apdu);
          }

        case ApduType.GloEventNotificationRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloEventNotificationRequestApdu(apdu);
          }

        case ApduType.GloActionRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloActionRequestApdu(apdu);
          }

        case ApduType.GloGetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloGetResponseApdu(apdu);
          }

        case ApduType.GloSetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloSetResponseApdu(apdu);
          }

        case ApduType.GloActionResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new GloActionResponseApdu(apdu);
          }

        case ApduType.DedGetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedGetRequestApdu(apdu);
          }

        case ApduType.DedSetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedSetRequestApdu(apdu);
          }

        case ApduType.DedEventNotificationRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedEventNotificationRequestApdu(apdu);
          }

        case ApduType.DedActionRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedActionRequestApdu(apdu);
          }

        case ApduType.DedGetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedGetResponseApdu(apdu);
          }

        case ApduType.DedSetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedSetResponseApdu(apdu);
          }

        case ApduType.DedActionResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(ref en);
            return new DedActionResponseApdu(apdu);
          }

        case ApduType.aarq:
          return CosemOpenRequestApdu.InternalDecode(ref en);

        case ApduType.aare:
          return CosemOpenResponseApdu.InternalDecode(ref en);

        case ApduType.rlrq:
          return CosemReleaseRequestApdu.InternalDecode(ref en);

        case ApduType.rlre:
          return CosemReleaseResponseApdu.InternalDecode(ref en);

        case ApduType.InitiateRequest:
          return CosemInitiateRequestApdu.InternalDecode(ref en);

        case ApduType.InitiateResponse:
          return CosemInitiateResponseApdu.InternalDecode(ref en);

        case ApduType.ConfirmedServiceError:
          return CosemConfirmedServiceErrorApdu.InternalDecode(ref en);

        case ApduType.ExceptionResponse:
          return ExceptionResponseApdu.InternalDecode(ref en);

        // Undefined is rejected by name rather than by number, so its message differs from the
        // default case.
        case ApduType.Undefined:
          throw new CosemException(String.Format(CultureInfo.InvariantCulture, "APDU {0} not supported", apduType));

        case ApduType.AccessRequest:
            return AccessRequestApdu.InternalDecode(ref en);

        case ApduType.AccessResponse:
            return AccessResponseApdu.InternalDecode(ref en);

        case ApduType.GeneralGloCiphering:
            return GeneralGloCipheringApdu.InternalDecode(ref en);

        case ApduType.GeneralDedCiphering:
            return GeneralDedCipheringApdu.InternalDecode(ref en);

         case ApduType.GeneralBlockTransfer:
            return GeneralBlockTransferApdu.InternalDecode(ref en);

        // The raw tag number is reported, since an unnamed value has no readable ApduType name.
        default:
          throw new CosemException(String.Format(CultureInfo.InvariantCulture, "Invalid APDU tag {0}", (byte)apduType));
      }
    }

    /// <summary>
    /// Decodes apdu from specified stream.
    /// </summary>
    /// <param name="stream">The input stream to decode apdu from.</param>
    /// <returns>The instance of decoded Apdu object.</returns>
    public static CosemApdu Decode(Stream stream)
    {
      // Decode(byte[]) reaches this overload through a MemoryStream, while Decode(List<byte>) and
      // Clone use the enumerator overload.
      ApduType apduType = (ApduType)AxdrHelper.DecodeUInt8(stream);
      switch (apduType)
      {
        case ApduType.ReadRequest:
          return ReadRequestApdu.InternalDecode(stream);

        case ApduType.WriteRequest:
          return WriteRequestApdu.InternalDecode(stream);

        case ApduType.UnconfirmedWriteRequest:
          return UnconfirmedWriteRequestApdu.InternalDecode(stream);

        case ApduType.InformationReportRequest:
          return InformationReportRequestApdu.InternalDecode(stream);

        case ApduType.ReadResponse:
          return ReadResponseApdu.InternalDecode(stream);

        case ApduType.WriteResponse:
          return WriteResponseApdu.InternalDecode(stream);

        case ApduType.DataNotification:
          return DataNotificationApdu.InternalDecode(stream);

        case ApduType.GetRequest:
          return GetRequestApdu.InternalDecode(stream);

        case ApduType.SetRequest:
          return SetRequestApdu.InternalDecode(stream);

        case ApduType.EventNotificationRequest:
          return EventNotificationRequestApdu.InternalDecode(stream);

        case ApduType.ActionRequest:
          return ActionRequestApdu.InternalDecode(stream);

        case ApduType.GetResponse:
          return GetResponseApdu.InternalDecode(stream);

        case ApduType.SetResponse:
          return SetResponseApdu.InternalDecode(stream);

        case ApduType.ActionResponse:
          return ActionResponseApdu.InternalDecode(stream);

        case ApduType.GloInitiateRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloInitiateRequestApdu(apdu);
          }

        case ApduType.GloReadRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloReadRequestApdu(apdu);
          }

        case ApduType.GloWriteRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloWriteRequestApdu(apdu);
          }

        case ApduType.GloInitiateResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloInitiateResponseApdu(apdu);
          }

        case ApduType.GloReadResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloReadResponseApdu(apdu);
          }

        case ApduType.GloWriteResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloWriteResponseApdu(apdu);
          }

        case ApduType.GloConfirmedServiceError:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloConfirmedServiceErrorApdu(apdu);
          }

        case ApduType.GloUnconfirmedWriteRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloUnconfirmedWriteRequestApdu(apdu);
          }

        case ApduType.GloInformationReportRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloInformationReportRequestApdu(apdu);
          }

        case ApduType.GloGetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloGetRequestApdu(apdu);
          }

        case ApduType.GloSetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloSetRequestApdu(apdu);
          }

        case ApduType.GloEventNotificationRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloEventNotificationRequestApdu(apdu);
          }

        case ApduType.GloActionRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloActionRequestApdu(apdu);
          }

        case ApduType.GloGetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloGetResponseApdu(apdu);
          }

        case ApduType.GloSetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloSetResponseApdu(apdu);
          }

        case ApduType.GloActionResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new GloActionResponseApdu(apdu);
          }

        case ApduType.DedGetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedGetRequestApdu(apdu);
          }

        case ApduType.DedSetRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedSetRequestApdu(apdu);
          }

        case ApduType.DedEventNotificationRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedEventNotificationRequestApdu(apdu);
          }

        case ApduType.DedActionRequest:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedActionRequestApdu(apdu);
          }

        case ApduType.DedGetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedGetResponseApdu(apdu);
          }

        case ApduType.DedSetResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedSetResponseApdu(apdu);
          }

        case ApduType.DedActionResponse:
          {
            List<byte> apdu = CosemApduCiphered.InternalDecodeMessage(stream);
            return new DedActionResponseApdu(apdu);
          }

        case ApduType.aarq:
          return CosemOpenRequestApdu.InternalDecode(stream);

        case ApduType.aare:
          return CosemOpenResponseApdu.InternalDecode(stream);

        case ApduType.rlrq:
          return CosemReleaseRequestApdu.InternalDecode(stream);

        case ApduType.rlre:
          return CosemReleaseResponseApdu.InternalDecode(stream);

        case ApduType.InitiateRequest:
          return CosemInitiateRequestApdu.InternalDecode(stream);

        case ApduType.InitiateResponse:
          return CosemInitiateResponseApdu.InternalDecode(stream);

        case ApduType.ConfirmedServiceError:
          return CosemConfirmedServiceErrorApdu.InternalDecode(stream);

        case ApduType.ExceptionResponse:
          return ExceptionResponseApdu.InternalDecode(stream);

        case ApduType.Undefined:
          throw new CosemException(String.Format(CultureInfo.InvariantCulture, "APDU {0} not supported", apduType));

        case ApduType.AccessRequest:
            return AccessRequestApdu.InternalDecode(stream);

        case ApduType.AccessResponse:
            return AccessResponseApdu.InternalDecode(stream);

        case ApduType.GeneralGloCiphering:
            return GeneralGloCipheringApdu.InternalDecode(stream);

        case ApduType.GeneralDedCiphering:
            return GeneralDedCipheringApdu.InternalDecode(stream);

        case ApduType.GeneralBlockTransfer:
            return GeneralBlockTransferApdu.InternalDecode(stream);

        default:
          throw new CosemException(String.Format(CultureInfo.InvariantCulture, "Invalid APDU tag {0}", (byte)apduType));
      }
    }

    /// <summary>
    /// Tries to decode apdu from specified byte enumerator.
    /// </summary>
    /// <param name="en">The byte enumerator to decode apdu from.</param>
    /// <returns>The instance of decoded Apdu object or null if apdu is invalid.</returns>
    public static CosemApdu TryDecode(ref List<byte>.Enumerator en)
    {
      try
      {
        // Only CosemException is turned into null. Any other exception thrown while decoding still
        // reaches the caller.
        return Decode(ref en);
      }
      catch (CosemException)
      {
        return null;
      }
    }

    /// <summary>
    /// Tries to decode apdu from specified stream.
    /// </summary>
    /// <param name="stream">The input stream to decode apdu from.</param>
    /// <returns>The instance of decoded Apdu object or null if apdu is invalid.</returns>
    public static CosemApdu TryDecode(Stream stream)
    {
      try
      {
        return Decode(stream);
      }
      catch (CosemException)
      {
        return null;
      }
    }

    /// <summary>
    /// Tries to decode apdu from specified byte buffer.
    /// </summary>
    /// <param name="data">The byte buffer to decode apdu from.</param>
    /// <returns>The instance of decoded Apdu object or null if apdu is invalid.</returns>
    public static CosemApdu TryDecode(byte[] data)
    {
      try
      {
        // A null array still throws, because MemoryStream rejects null with ArgumentNullException,
        // which is not caught here.
        return Decode(data);
      }
      catch (CosemException)
      {
        return null;
      }
    }

    //// overridables ////

    /// <summary>
    /// Checks whether the apdu message is CosemBlockApdu (BlockLengthApdu or BlockApdu).
    /// </summary>
    /// <returns>True if CosemBlockApdu, false otherwise.</returns>
    public virtual bool IsBlockApdu()
    {
      // Overridden by block APDUs; the value feeds GetHashCode.
      return false;
    }

    /// <summary>
    /// Reads the count (size) of with list element if the specific apdu contains with list.
    /// </summary>
    /// <returns>The count of with list element.</returns>
    public virtual int WithListCount()
    {
      // -1 means the APDU has no with-list, which keeps it apart from a with-list of zero
      // elements. The value also feeds GetHashCode.
      return -1;
    }

    /// <summary>
    /// Checks if the message is confirmed service request/response.
    /// </summary>
    /// <returns>True if confirmed service, false otherwise.</returns>
    [Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.")]
    public virtual bool IsConfirmed()
    {
      return false;
    }

    /// <summary>
    /// Checks whether the apdu message is ciphered message (Glo or Ded).
    /// </summary>
    /// <returns>True if ciphered apdu, false otherwise.</returns>
    public virtual bool IsCiphered()
    {
      return false;
    }

    /// <summary>
    /// Checks whether the apdu message is Glo message.
    /// </summary>
    /// <returns>True if Glo apdu, false otherwise.</returns>
    public virtual bool IsGloCiphered()
    {
      return false;
    }

    /// <summary>
    /// Checks whether the apdu message is Ded message.
    /// </summary>
    /// <returns>True if Ded apdu, false otherwise.</returns>
    public virtual bool IsDedCiphered()
    {
      return false;
    }

    /// <summary>
    /// Checks whether the apdu is general.
    /// </summary>
    /// <returns>True if general apdu, false otherwise.</returns>
    public virtual bool IsGeneral()
    {
      return false;
    }

    //// methods ////

    /// <summary>
    /// Returns a String that represents the current object.
    /// </summary>
    /// <param name="level">The indent level.</param>
    /// <returns>A String that represents the current object.</returns>
    public abstract string ToString(int level);

    /// <summary>
    /// Returns a String that represents the current object.
    /// </summary>
    /// <returns>A String that represents the current object.</returns>
    public override string ToString()
    {
      return ToString(0);
    }

    /// <summary>
    /// Returns if two instances of CosemApdu class are equal.
    /// </summary>
    /// <param name="obj">The CosemApdu instance to compare with.</param>
    /// <returns>If the instances are equal.</returns>
    public override bool Equals(object obj)
    {
      // Equality is by encoded bytes, so two separately built APDUs with identical encodings
      // compare equal.
      if (obj == null)
        return false;

      CosemApdu o = obj as CosemApdu;
      if (o == null)
        return false;

      // The reference check and the type check return before the costlier work of encoding both
      // objects.
      if (ReferenceEquals(this, o))
        return true;

      if (!Type.Equals(o.Type))
        return false;

      // Both objects are fully encoded on every comparison. Any exception from Encode propagates
      // out of Equals.
      List<byte> buf = new List<byte>();
      Encode(buf);
      List<byte> objBuf = new List<byte>();
      o.Encode(objBuf);
      if (buf.Count != objBuf.Count)
        return false;

      for (int i = 0; i < buf.Count; ++i)
      {
        if (buf[i] != objBuf[i])
          return false;
      }

      return true;
    }

    /// <summary>
    /// Returns a Hash code for this CosemApdu instance.
    /// </summary>
    /// <returns>Hash code for the current CosemApdu instance.</returns>
    public override int GetHashCode()
    {
      // Only cheap members are combined here, so nothing is encoded. Subclasses add their invoke
      // id on top.
      return Type.GetHashCode() ^ IsBlockApdu().GetHashCode() ^ WithListCount().GetHashCode();
    }

    /// <summary>
    /// Encodes apdu to buffer.
    /// </summary>
    /// <returns>The encoded buffer.</returns>
    public byte[] Encode()
    {
      List<byte> buf = new List<byte>();
      Encode(buf);
      // Returns a new array on each call; changing it does not affect the APDU.
      return buf.ToArray();
    }

    /// <summary>
    /// Decodes apdu from specified buffer.
    /// </summary>
    /// <param name="data">The buffer to decode from.</param>
    /// <returns>The decoded CosemApdu instance.</returns>
    public static CosemApdu Decode(byte[] data)
    {
      using (MemoryStream ms = new MemoryStream(data))
      {
        // The stream is disposed after decoding. Any bytes after the first APDU are not reported
        // to the caller.
        return Decode(ms);
      }
    }

    /// <summary>
    /// Decodes apdu from specified buffer.
    /// </summary>
    /// <param name="data">The buffer to decode from.</param>
    /// <returns>The decoded CosemApdu instance.</returns>
    public static CosemApdu Decode(List<byte> data)
    {
      // List<byte>.Enumerator is a struct, so it is passed by ref for the decoders' reads to
      // advance this same position.
      List<byte>.Enumerator en = data.GetEnumerator();
      return Decode(ref en);
    }

    /// <summary>
    /// Clones the current Apdu object.
    /// </summary>
    /// <returns>The cloned Apdu object.</returns>
    public CosemApdu Clone()
    {
      // The copy is rebuilt from encoded bytes. Only state that Encode writes and the decoder
      // reads back carries over. Members such as CodeOptions are set on the copy only if the
      // decoder sets them.
      List<byte> buf = new List<byte>();
      Encode(buf);
      List<byte>.Enumerator en = buf.GetEnumerator();
      return Decode(ref en);
    }

    /// <summary>
    /// Checks if the response apdu is according to the request apdu. It compares the types, invokeId, etc.
    /// </summary>
    /// <param name="request">The request apdu.</param>
    /// <param name="response">The response apdu.</param>
    /// <param name="message">Error message.</param>
    /// <returns>True if the response is acceptable, False otherwise.</returns>
    public static bool IsAcceptableResponse(CosemApdu request, CosemApdu response, out string message)
    {
      if (request == null)
        throw new ArgumentNullException("request");

      if (response == null)
        throw new ArgumentNullException("response");

      // The message stays empty whenever the method returns true.
      message = string.Empty;

      // Exception and confirmed-service-error responses are accepted for any request. They are
      // checked first, so they skip the pairing and invoke-id checks below.
      if (response.Type == ApduType.ExceptionResponse || response.Type == ApduType.ConfirmedServiceError)
        return true;

      // An association response must answer an association request, and a release response a
      // release request.
      if (response.Type == ApduType.aare && request.Type != ApduType.aarq)
      {
        message = "Aarq is expected.";
        return false;
      }

      if (response.Type == ApduType.rlre && request.Type != ApduType.rlrq)
      {
        message = "Rlrq is expected.";
        return false;
      }

      // Invoke id and priority are compared only when the response derives from CosemApduLn. Other
      // responses, such as AccessResponseApdu, which derives straight from CosemApdu, pass without
      // these checks.
      CosemApduLn requestLn = request as CosemApduLn;
      CosemApduLn responseLn = response as CosemApduLn;
      if (responseLn != null)
      {
        // An LN response to a non-LN request cannot be matched by invoke id, so it is refused.
        if (requestLn == null)
        {
          message = "CosemApduLn is expected.";
          return false;
        }

        if (requestLn.InvokeIdAndPriority.InvokeId != responseLn.InvokeIdAndPriority.InvokeId)
        {
          message = string.Format("Wrong invokeId: {0}, expected: {1}.", responseLn.InvokeIdAndPriority.InvokeId, requestLn.InvokeIdAndPriority.InvokeId);
          return false;
        }

        if (requestLn.InvokeIdAndPriority.IsPriority != responseLn.InvokeIdAndPriority.IsPriority)
        {
          message = string.Format("Wrong priority: {0}, expected: {1}.", responseLn.InvokeIdAndPriority.IsPriority, requestLn.InvokeIdAndPriority.IsPriority);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Converts the value of the current CosemApdu object to its equivalent string representation using the specified format.
    /// </summary>
    /// <param name="format">The hex format of the encoded apdu (X, x, 0X, 0x, XC, xc, 0XC, 0xc); any other value gives the structured text.</param>
    /// <returns>The string representation of the apdu.</returns>
    public string ToString(String format)
    {
      try
      {
        // For encoded bytes 01 AB: "X" gives "01-AB", "x" gives "01-ab", "0X" gives "0x01-AB",
        // "XC" gives "01AB" and "0xc" gives "0x01ab". The prefix is a lowercase "0x" in every
        // variant.
        switch (format)
        {
          case "X":
            return BitConverter.ToString(Encode());
          case "x":
            return BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture);
          case "0X":
            return "0x" + BitConverter.ToString(Encode());
          case "0x":
            return "0x" + BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture);
          case "XC":
            return BitConverter.ToString(Encode()).Replace("-", string.Empty);
          case "xc":
            return BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture).Replace("-", string.Empty);
          case "0XC":
            return "0x" + BitConverter.ToString(Encode()).Replace("-", string.Empty);
          case "0xc":
            return "0x" + BitConverter.ToString(Encode()).ToLower(CultureInfo.InvariantCulture).Replace("-", string.Empty);
          // A null or unrecognised format gives the indented structure text instead of hex.
          default:
            return ToString();
        }
      }
      catch (Exception ex)
      {
        // Any exception from encoding or formatting becomes text, so this overload does not throw.
        return "APDU error " + ex.Message;
      }
    }

    public string ToString(String format, IFormatProvider formatProvider)
    {
      // Gives the same result as ToString(format); only the format string selects the output.
      return ToString(format);
    }
  }

  /// <summary>
  /// Represents CosemApduLn base class.
  /// </summary>
  public abstract class CosemApduLn : CosemApdu
  {
    /// <summary>
    /// The invoke id and priority class instance.
    /// </summary>
    public InvokeIdAndPriority InvokeIdAndPriority;

    /// <summary>
    /// Returns a Hash code for this CosemApduLn instance.
    /// </summary>
    /// <returns>Hash code for the current CosemApduLn instance.</returns>
    public override int GetHashCode()
    {
      // Adds the invoke id and priority to the base hash of type, block flag and with-list count.
      return base.GetHashCode() ^ InvokeIdAndPriority.GetHashCode();
    }

    /// <summary>
    /// Checks if the apdu is confirmed service.
    /// </summary>
    /// <returns>True if confirmed service, false otherwise.</returns>
    [Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.")]
    public override bool IsConfirmed()
    {
      // Read from InvokeIdAndPriority, so the result changes whenever that field is replaced.
      return InvokeIdAndPriority.IsConfirmed;
    }
  }
}
