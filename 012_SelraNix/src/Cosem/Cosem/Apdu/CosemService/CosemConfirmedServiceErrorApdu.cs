/*
 * Models a confirmed-service-error response as three one-byte fields: a reason, an error-type tag,
 * and a detail value whose meaning depends on the tag. The reason and the tag are fixed at
 * construction. The detail is kept as a raw byte and exposed through one typed property per tag,
 * and each property can only be used when its tag matches. Encode writes the APDU type byte
 * followed by reason, tag and detail, and InternalDecode reads those three bytes back in the same
 * order, filling the detail directly. ToString renders the error as reason.tag.detail for logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Represents an confirmed-service-error response APDU
    /// </summary>
    public class CosemConfirmedServiceErrorApdu : CosemApdu
    {
        /// <summary>
        /// Gets the type of the apdu.
        /// </summary>
        public override ApduType Type
        {
            get { return ApduType.ConfirmedServiceError; }
        }

        #region ErrorReason
        /// <summary>
        /// Fixed at construction and encoded as the second byte, directly after the APDU type.
        /// </summary>
        private readonly ConfirmedServiceErrorReason _errorReason;

        /// <summary>
        /// Gets the reason of the error
        /// </summary>
        public ConfirmedServiceErrorReason ErrorReason
        {
            get { return _errorReason; }
        }

        #endregion

        #region ErrorType
        /// <summary>
        /// The tag that decides which typed property below may read or write _value. It is
        /// readonly, so an instance cannot change how it interprets the detail byte after it is
        /// built.
        /// </summary>
        private readonly ServiceErrorType _errorType;

        /// <summary>
        /// Gets the type of the error
        /// </summary>
        public ServiceErrorType ErrorType
        {
            get { return _errorType; }
        }

        #endregion


        #region Value

        /// <summary>
        /// Raw detail byte shared by every typed property. It stays 0 until a matching setter or
        /// InternalDecode assigns it, so a freshly constructed instance encodes 0 as its detail.
        /// </summary>
        private byte _value = 0;

        /// <summary>
        /// Returns the detail as the enum type chosen by _errorType, boxed as Enum. Each case calls
        /// the property that matches the tag being switched on, so CheckTag cannot throw here. A
        /// tag value not listed in the switch yields null rather than an exception.
        /// </summary>
        public Enum Value
        {
            get
            {
                switch (_errorType)
                {
                    case ServiceErrorType.ApplicationReference:
                        return ApplicationReference;
                    case ServiceErrorType.HardwareResource:
                        return HardwareResource;
                    case ServiceErrorType.VdeStateError:
                        return VdeStateError;
                    case ServiceErrorType.Service:
                        return Service;
                    case ServiceErrorType.Definition:
                        return Definition;
                    case ServiceErrorType.Access:
                        return Access;
                    case ServiceErrorType.Initiate:
                        return Initiate;
                    case ServiceErrorType.LoadDataSet:
                        return LoadDataSet;
                    case ServiceErrorType.Task:
                        return Task;
                    default:
                        return null;
                }
            }
        }

        private const string _invalidTagString = "Invalid tag";
        /// <summary>
        /// Guard used by every typed accessor. It throws CosemException when the requested tag
        /// differs from the one fixed at construction. For example, reading Access on an instance
        /// built with ServiceErrorType.Task fails instead of reinterpreting the byte.
        /// </summary>
        private void CheckTag(ServiceErrorType errorType)
        {
            if (_errorType != errorType)
                throw new CosemException(_invalidTagString);
        }

        /// <summary>
        /// Each typed property below follows the same pattern: check the tag, then cast _value to
        /// or from that tag's enum. Setting one therefore requires the matching errorType to have
        /// been passed to the constructor.
        /// </summary>
        public ServiceErrorApplicationReference ApplicationReference
        {
            get
            {
                CheckTag(ServiceErrorType.ApplicationReference);
                return (ServiceErrorApplicationReference)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.ApplicationReference);
                _value = (byte)value;
            }
        }

        public ServiceErrorHardwareResource HardwareResource
        {
            get
            {
                CheckTag(ServiceErrorType.HardwareResource);
                return (ServiceErrorHardwareResource)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.HardwareResource);
                _value = (byte)value;
            }
        }

        public ServiceErrorVdeStateError VdeStateError
        {
            get
            {
                CheckTag(ServiceErrorType.VdeStateError);
                return (ServiceErrorVdeStateError)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.VdeStateError);
                _value = (byte)value;
            }
        }

        public ServiceErrorService Service
        {
            get
            {
                CheckTag(ServiceErrorType.Service);
                return (ServiceErrorService)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.Service);
                _value = (byte)value;
            }
        }

        public ServiceErrorDefinition Definition
        {
            get
            {
                CheckTag(ServiceErrorType.Definition);
                return (ServiceErrorDefinition)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.Definition);
                _value = (byte)value;
            }
        }

        public ServiceErrorAccess Access
        {
            get
            {
                CheckTag(ServiceErrorType.Access);
                return (ServiceErrorAccess)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.Access);
                _value = (byte)value;
            }
        }

        public ServiceErrorInitiate Initiate
        {
            get
            {
                CheckTag(ServiceErrorType.Initiate);
                return (ServiceErrorInitiate)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.Initiate);
                _value = (byte)value;
            }
        }

        public ServiceErrorLoadDataSet LoadDataSet
        {
            get
            {
                CheckTag(ServiceErrorType.LoadDataSet);
                return (ServiceErrorLoadDataSet)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.LoadDataSet);
                _value = (byte)value;
            }
        }

        public ServiceErrorTask Task
        {
            get
            {
                CheckTag(ServiceErrorType.Task);
                return (ServiceErrorTask)_value;
            }
            set
            {
                CheckTag(ServiceErrorType.Task);
                _value = (byte)value;
            }
        }

        #endregion

        /// <summary>
        /// Create new instance of CosemConfirmedServiceErrorApdu
        /// </summary>
        public CosemConfirmedServiceErrorApdu(ConfirmedServiceErrorReason errorReason,
            ServiceErrorType errorType)
        {
            _errorReason = errorReason;
            _errorType = errorType;
        }
        /// <summary>
        /// Writes four bytes in order: APDU type, reason, tag, detail. For example, an Access error
        /// emits [Type, reason, Access, detail]; InternalDecode expects the last three in that same
        /// order.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)_errorReason, buf);
            AxdrHelper.EncodeUInt8((byte)_errorType, buf);
            // _value is written whether or not any setter ran, so the detail byte is always
            // present in the output.
            AxdrHelper.EncodeUInt8((byte)_value, buf);
        }
        /// <summary>
        /// Stream variant with the same byte layout as the list overload; a change to the format
        /// must be made in both.
        /// </summary>
        public override void Encode(Stream stream)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)_errorReason, stream);
            AxdrHelper.EncodeUInt8((byte)_errorType, stream);
            AxdrHelper.EncodeUInt8((byte)_value, stream);
        }
        /// <summary>
        /// Reads reason, tag and detail from the enumerator, which must already be past the type
        /// byte that Encode writes first. The enumerator is a struct, so it is passed by ref to let
        /// the caller see how far decoding advanced. The bytes are cast to enums without range
        /// checks.
        /// </summary>
        internal static CosemConfirmedServiceErrorApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var reason = AxdrHelper.DecodeUInt8(ref en);
            ServiceErrorType type =
                (ServiceErrorType)AxdrHelper.DecodeUInt8(ref en);
            var apdu = new CosemConfirmedServiceErrorApdu((ConfirmedServiceErrorReason)reason, type);
            // Assigns the field directly instead of going through a typed setter, so any byte
            // value is kept, even one the tag's enum does not name.
            apdu._value = AxdrHelper.DecodeUInt8(ref en);
            return apdu;
        }
        /// <summary>
        /// Stream counterpart of the enumerator decode; the stream must be positioned just after
        /// the type byte.
        /// </summary>
        internal static CosemConfirmedServiceErrorApdu InternalDecode(Stream stream)
        {
            var reason = AxdrHelper.DecodeUInt8(stream);
            ServiceErrorType type =
                (ServiceErrorType)AxdrHelper.DecodeUInt8(stream);
            var apdu = new CosemConfirmedServiceErrorApdu((ConfirmedServiceErrorReason)reason, type);
            apdu._value = AxdrHelper.DecodeUInt8(stream);
            return apdu;
        }

        public override string ToString()
        {
            return ToString(0);
        }

        /// <summary>
        /// Indents with one tab per level and renders the error as reason.tag.detail, where the
        /// detail uses the tag's enum name when the tag is known.
        /// </summary>
        public override string ToString(int level)
        {
            string t = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(t);
            sb.Append(Type);
            sb.Append(t);
            sb.AppendLine("{");
            sb.Append(t);
            sb.Append("\t");
            sb.Append(_errorReason);
            sb.Append('.');
            sb.Append(_errorType);
            sb.Append('.');
            switch (_errorType)
            {
                case ServiceErrorType.ApplicationReference:
                    sb.Append(ApplicationReference);
                    break;
                case ServiceErrorType.HardwareResource:
                    sb.Append(HardwareResource);
                    break;
                case ServiceErrorType.VdeStateError:
                    sb.Append(VdeStateError);
                    break;
                case ServiceErrorType.Service:
                    sb.Append(Service);
                    break;
                case ServiceErrorType.Definition:
                    sb.Append(Definition);
                    break;
                case ServiceErrorType.Access:
                    sb.Append(Access);
                    break;
                case ServiceErrorType.Initiate:
                    sb.Append(Initiate);
                    break;
                case ServiceErrorType.LoadDataSet:
                    sb.Append(LoadDataSet);
                    break;
                case ServiceErrorType.Task:
                    sb.Append(Task);
                    break;
                // No typed property matches an unlisted tag, so the raw detail number is printed
                // instead.
                default:
                    sb.Append(_value);
                    break;
            }
            sb.AppendLine();
            sb.Append(t);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
