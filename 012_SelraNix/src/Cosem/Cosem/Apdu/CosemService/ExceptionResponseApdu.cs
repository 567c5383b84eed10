/*
 * Models an exception-response as the APDU type byte followed by two one-byte codes: a state error
 * and a service error. Both are plain public fields set by the constructor. Encode and
 * InternalDecode use the same three-byte layout, and ToString prints both codes by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
	/// <summary>
	/// Represents an exception-response
	/// </summary>
	public class ExceptionResponseApdu : CosemApdu
	{
        /// <summary>
        /// Gets the type of apdu.
        /// </summary>
		public override ApduType Type
		{
			get
			{
				return ApduType.ExceptionResponse;
			}
		}

		#region StateError

		public enum StateError : byte
		{
			ServiceNotAllowed = 1,
			ServiceUnknown = 2
		}

		#endregion //StateError

		#region ServiceError

		public enum ServiceError : byte
		{
			OperationNotPossible = 1,
			ServiceNotSupported = 2,
			OtherReason = 3,
			Ciphering = 5
		}

		#endregion //ServiceError

		#region Members

		public StateError AStateError;
		public ServiceError AServiceError;

		#endregion //Members

		public ExceptionResponseApdu(StateError stateError, ServiceError serviceError)
		{
			AStateError = stateError;
			AServiceError = serviceError;
		}

		/// <summary>
		/// Emits exactly three bytes: type, state error, service error. The decoders read the last
		/// two in the same order.
		/// </summary>
		public override void Encode(List<byte> buf)
		{
			// encode the type
			AxdrHelper.EncodeUInt8((byte)this.Type, buf);
			AxdrHelper.EncodeUInt8((byte)AStateError, buf);
			AxdrHelper.EncodeUInt8((byte)AServiceError, buf);
		}

		public override void Encode(Stream stream)
		{
			// encode the type
			AxdrHelper.EncodeUInt8((byte)this.Type, stream);
			AxdrHelper.EncodeUInt8((byte)AStateError, stream);
			AxdrHelper.EncodeUInt8((byte)AServiceError, stream);
		}

		/// <summary>
		/// Reads the state error and then the service error, with the type byte already consumed.
		/// The raw bytes are cast without checks, so an undefined code is kept and ToString prints
		/// it as a number.
		/// </summary>
		internal static ExceptionResponseApdu InternalDecode(ref List<byte>.Enumerator en)
		{
			byte state = AxdrHelper.DecodeUInt8(ref en);
			ServiceError sError = (ServiceError)AxdrHelper.DecodeUInt8(ref en); 
			return new ExceptionResponseApdu((StateError)state, sError);

		}

		/// <summary>
		/// Same as the enumerator decode, but reads from a stream positioned just after the type
		/// byte.
		/// </summary>
		internal static ExceptionResponseApdu InternalDecode(Stream stream)
		{
			byte state = AxdrHelper.DecodeUInt8(stream);
			ServiceError sError = (ServiceError)AxdrHelper.DecodeUInt8(stream);
			return new ExceptionResponseApdu((StateError)state, sError);

		}

		public override string ToString()
		{
			return ToString(0);
		}

		public override string ToString(int level)
		{
			string t = new string('\t', level);
			StringBuilder sb = new StringBuilder();
			sb.Append(t);
			sb.Append(Type);
			sb.AppendLine();
			sb.Append(t);
			sb.AppendLine("{");
			sb.Append(t);
			sb.Append("\tStateError = ");
			sb.AppendLine(AStateError.ToString());
			sb.Append(t);
			sb.Append("\tServiceError = ");
			sb.AppendLine(AServiceError.ToString());
			sb.Append(t);
			sb.Append("}");
			return sb.ToString();
		}
	}
}
