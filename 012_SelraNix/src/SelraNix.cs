using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Int8 = System.SByte;
using UInt8 = System.Byte;

namespace SelraNix {
    /// <summary>
    /// Lightweight structure used a part of the xDLMS APDU message fields.
    /// It represents the access method for a single data variable.
    /// </summary>
    public struct AccessRequestSpecification {
        /// <summary>
        /// The sub type of the AccessRequestSpecification.
        /// </summary>
        public readonly SubType ASubType;
        /// <summary>
        /// The object definition.
        /// </summary>
        public ObjectDefinition Object;
        /// <summary>
        /// Attribute ID or method ID depending on the sub-type.
        /// </summary>
        public Int8 AttributeOrMethodId;
        /// <summary>
        /// Access selector applicable only to GET and SET with selection.
        /// </summary>
        public UInt8 AccessSelector;
        /// <summary>
        /// Access parameters applicable only to GET and SET with selection.
        /// </summary>
        public Data AccessParameters;
        /// <summary>
        /// Returns an attribute descriptor.
        /// </summary>
        /// <value>The attribute descriptor.</value>
        public AttributeDescriptor Attribute { get { return new AttributeDescriptor(Object, AttributeOrMethodId); } }
        /// <summary>
        /// Returns a method descriptor.
        /// </summary>
        /// <value>The method descriptor.</value>
        public MethodDescriptor Method { get { return new MethodDescriptor(Object, AttributeOrMethodId); } }
        /// <summary>
        /// Returns an attribute descriptor with selection.
        /// </summary>
        /// <value>The attribute descriptor.</value>
        public AttributeDescriptorWithSelection AttributeWithSelection {
            get {
                // Built fresh on every read from Object and AttributeOrMethodId. Changes to the
                // fields are therefore reflected here, and assigning to the returned value does
                // not write back to this struct.
                return new AttributeDescriptorWithSelection(Attribute, AccessSelector, AccessParameters);
            }
        }
        /// <summary>
        /// Initializes a new AccessRequestSpecificaiton instance.
        /// </summary>
        /// <param name="aSubType">Sub type.</param>
        /// <param name="objectDefinition">Class, instance and version of the object.</param>
        /// <param name="attributeOrMethodId">Attribute or method id.</param>
        public AccessRequestSpecification(SubType aSubType, ObjectDefinition objectDefinition, Int8 attributeOrMethodId) :
            this(aSubType, objectDefinition, attributeOrMethodId, 0, new Data()) {
        }
        /// <summary>
        /// Initializes a new AccessRequestSpecificaiton instance.
        /// </summary>
        /// <param name="aSubType">Sub type.</param>
        /// <param name="objectDefinition">Class, instance and version of the object.</param>
        /// <param name="attributeOrMethodId">Attribute or method id.</param>
        /// <param name="accessSelector">Access selector.</param>
        /// <param name="accessParameters">Access parameters.</param>
        public AccessRequestSpecification(SubType aSubType, ObjectDefinition objectDefinition, Int8 attributeOrMethodId, UInt8 accessSelector, Data accessParameters) {
            // The short constructor passes selector 0 and an empty Data. These two fields are
            // written only for GetWithSelection and SetWithSelection, so for Get, Set and Action
            // they never reach the wire.
            this.ASubType = aSubType;
            this.Object = objectDefinition;
            this.AttributeOrMethodId = attributeOrMethodId;
            this.AccessSelector = accessSelector;
            this.AccessParameters = accessParameters;
        }
        /// <summary>
        /// Make access request to get the given attribute.
        /// </summary>
        /// <param name="attribute">The attribute descriptor.</param>
        /// <returns>Access request specification.</returns>
        public static AccessRequestSpecification MakeGet(AttributeDescriptor attribute) {
            return new AccessRequestSpecification(SubType.Get, attribute.Object, attribute.AttributeId);
        }
        /// <summary>
        /// Make access request to set the given attribute.
        /// </summary>
        /// <param name="attribute">The attribute descriptor.</param>
        /// <returns>Access request specification.</returns>
        public static AccessRequestSpecification MakeSet(AttributeDescriptor attribute) {
            return new AccessRequestSpecification(SubType.Set, attribute.Object, attribute.AttributeId);
        }
        /// <summary>
        /// Make access request to invoke the given method.
        /// </summary>
        /// <param name="method">Method to invoke.</param>
        /// <returns>Access request specification.</returns>
        public static AccessRequestSpecification MakeAction(MethodDescriptor method) {
            return new AccessRequestSpecification(SubType.Action, method.Object, method.MethodId);
        }
        /// <summary>
        /// Make access request to get the given attribute with selection.
        /// </summary>
        /// <param name="attribute">The attribute with access selection descriptor.</param>
        /// <returns>Access request specification.</returns>
        public static AccessRequestSpecification MakeGet(AttributeDescriptorWithSelection attribute) {
            // Without access parameters, the selection form collapses to a plain Get and the
            // AccessSelector is dropped. Callers that need the WithSelection tag on the wire must
            // supply parameters that HasAccessParameters accepts.
            if (!attribute.HasAccessParameters()) {
                return MakeGet(attribute.Attribute);
            }
            return new AccessRequestSpecification(
                SubType.GetWithSelection,
                attribute.Attribute.Object,
                attribute.Attribute.AttributeId,
                attribute.AccessSelector,
                attribute.AccessParameters);
        }
        /// <summary>
        /// Make access request to set the given attribute with selection.
        /// </summary>
        /// <param name="attribute">The attribute with access selection descriptor.</param>
        /// <returns>Access request specification.</returns>
        public static AccessRequestSpecification MakeSet(AttributeDescriptorWithSelection attribute) {
            // Mirrors MakeGet: without access parameters this becomes a plain Set, and the
            // selector is not kept.
            if (!attribute.HasAccessParameters()) {
                return MakeSet(attribute.Attribute);
            }
            return new AccessRequestSpecification(
                SubType.SetWithSelection,
                attribute.Attribute.Object,
                attribute.Attribute.AttributeId,
                attribute.AccessSelector,
                attribute.AccessParameters);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            // Example at level 1 for a Get: "\tGet", then "\t{", then the attribute printed at
            // level 2, then "\t}". The closing brace has no trailing newline.
            string indent = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(indent);
            sb.Append(ASubType);
            sb.AppendLine();
            sb.Append(indent);
            sb.AppendLine("{");
            // For a sub type with no case, nothing is written between the braces. The result is
            // the tag, "{" and "}" on their own lines.
            switch (ASubType) {
                case SubType.Get:
                case SubType.Set:
                    sb.AppendLine(Attribute.ToString(level + 1));
                    break;
                case SubType.Action:
                    sb.AppendLine(Method.ToString(level + 1));
                    break;
                case SubType.GetWithSelection:
                case SubType.SetWithSelection:
                    sb.AppendLine(AttributeWithSelection.ToString(level + 1));
                    break;
            }
            sb.Append(indent);
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            Encode(buf, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Output buffer.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(List<Byte> buf, Data.CodeOptions codeOptions) {
            // The sub type byte goes out before the switch validates it. For an undefined value,
            // one byte has already been appended to buf when the exception is thrown. A
            // default-constructed instance has ASubType 0, which takes that path.
            AxdrHelper.EncodeUInt8((Byte)ASubType, buf);
            switch (ASubType) {
                case SubType.Get:
                case SubType.Set:
                    Attribute.Encode(buf);
                    break;
                case SubType.Action:
                    Method.Encode(buf);
                    break;
                case SubType.GetWithSelection:
                case SubType.SetWithSelection:
                    Attribute.Encode(buf);
                    AxdrHelper.EncodeUInt8(AccessSelector, buf);
                    AccessParameters.Encode(buf, codeOptions);
                    break;
                default:
                    // Reached for any ASubType outside 1..5, including the 0 of a
                    // default-constructed struct. The stream overload below must stay in step with
                    // this switch, byte for byte.
                    throw new CosemException("Invalid tag");
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            Encode(stream, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(System.IO.Stream stream, Data.CodeOptions codeOptions) {
            AxdrHelper.EncodeUInt8((Byte)ASubType, stream);
            switch (ASubType) {
                case SubType.Get:
                case SubType.Set:
                    Attribute.Encode(stream);
                    break;
                case SubType.Action:
                    Method.Encode(stream);
                    break;
                case SubType.GetWithSelection:
                case SubType.SetWithSelection:
                    Attribute.Encode(stream);
                    AxdrHelper.EncodeUInt8(AccessSelector, stream);
                    AccessParameters.Encode(stream, codeOptions);
                    break;
                default:
                    throw new CosemException("Invalid tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into AccessRequestSpecification.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded AccessRequestSpecification.</returns>
        public static AccessRequestSpecification Decode(ref List<Byte>.Enumerator en) {
            // Any byte can be cast to SubType. Values with no enum member land in the default
            // branch and throw. The numeric enum values are the wire tags, so renumbering SubType
            // changes the encoding.
            switch ((SubType)AxdrHelper.DecodeUInt8(ref en)) {
                case SubType.Get:
                    return MakeGet(AttributeDescriptor.Decode(ref en));
                case SubType.Set:
                    return MakeSet(AttributeDescriptor.Decode(ref en));
                case SubType.Action:
                    return MakeAction(MethodDescriptor.Decode(ref en));
                case SubType.GetWithSelection:
                    // A WithSelection tag is routed through
                    // MakeGet(AttributeDescriptorWithSelection), which falls back to a plain Get
                    // when HasAccessParameters reports none. The decoded ASubType can then differ
                    // from the tag on the wire, and re-encoding the result writes neither selector
                    // nor parameters. The same holds for SetWithSelection below.
                    return MakeGet(DecodeWithSelection(ref en));
                case SubType.SetWithSelection:
                    return MakeSet(DecodeWithSelection(ref en));
                default:
                    throw new CosemException("Invalid tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into AccessRequestSpecification.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded AccessRequestSpecification.</returns>
        public static AccessRequestSpecification Decode(System.IO.Stream stream) {
            switch ((SubType)AxdrHelper.DecodeUInt8(stream)) {
                case SubType.Get:
                    return MakeGet(AttributeDescriptor.Decode(stream));
                case SubType.Set:
                    return MakeSet(AttributeDescriptor.Decode(stream));
                case SubType.Action:
                    return MakeAction(MethodDescriptor.Decode(stream));
                case SubType.GetWithSelection:
                    return MakeGet(DecodeWithSelection(stream));
                case SubType.SetWithSelection:
                    return MakeSet(DecodeWithSelection(stream));
                default:
                    throw new CosemException("Invalid tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into AttributeDescriptorWithSelection.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded AttributeDescriptorWithSelection.</returns>
        private static AttributeDescriptorWithSelection DecodeWithSelection(ref List<Byte>.Enumerator en) {
            // The read order (descriptor, selector byte, Data) must match the write order in
            // Encode for the WithSelection sub types.
            AttributeDescriptor attribute = AttributeDescriptor.Decode(ref en);
            Byte accessSelector = AxdrHelper.DecodeUInt8(ref en);
            Data accessParameters = Data.Decode(ref en);
            return new AttributeDescriptorWithSelection(attribute, accessSelector, accessParameters);
        }
        /// <summary>
        /// Decode A-XDR representation into AttributeDescriptorWithSelection.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded AttributeDescriptorWithSelection.</returns>
        private static AttributeDescriptorWithSelection DecodeWithSelection(System.IO.Stream stream) {
            AttributeDescriptor attribute = AttributeDescriptor.Decode(stream);
            Byte accessSelector = AxdrHelper.DecodeUInt8(stream);
            Data accessParameters = Data.Decode(stream);
            return new AttributeDescriptorWithSelection(attribute, accessSelector, accessParameters);
        }
        /// <summary>
        /// Class_tpyes as defined in A-XDR.
        /// </summary>
        public enum SubType : byte {
            /// <summary>
            /// [1] Get-Request.
            /// </summary>
            Get = 1,
            /// <summary>
            /// [2] Set-Request.
            /// </summary>
            Set = 2,
            /// <summary>
            /// [3] Action-Request.
            /// </summary>
            Action = 3,
            /// <summary>
            /// [4] GetWithSelection-Request.
            /// </summary>
            GetWithSelection = 4,
            /// <summary>
            /// [5] SetWithSelection-Request.
            /// </summary>
            SetWithSelection = 5,
        }
    }

    /// <summary>
    /// Response when getting a single data variable.
    /// </summary>
    public struct GetDataResult {
        /// <summary>
        /// Value of the data variable.
        /// Used only when Result is set to DataAccessResult.Success.
        /// </summary>
        public Data Value;
        /// <summary>
        /// Result indicating success or reason for error.
        /// </summary>
        public DataAccessResult Result;
        /// <summary>
        /// Used to signal success.
        /// </summary>
        /// <param name="value">Value of the data variable.</param>
        public GetDataResult(Data value) {
            // Null is refused so that a Success result always has a value to encode. This is also
            // the path taken by Decode for tag 0.
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            Value = value;
            Result = DataAccessResult.Success;
        }
        /// <summary>
        /// Used to specify the error.
        /// </summary>
        /// <param name="result">Result code.</param>
        public GetDataResult(DataAccessResult result) {
            // Value is never left null, so the success branch of Encode and ToString can always
            // dereference it.
            Value = new Data(Data.Tag.DontCare);
            Result = result;
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            string indent = new string('\t', level);
            // On success the indent is not prefixed here, because Value.ToString applies the level
            // itself.
            if (Result == DataAccessResult.Success) {
                return Value.ToString(level);
            }
            return indent + Result.ToString();
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            Encode(buf, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Output buffer.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(List<Byte> buf, Data.CodeOptions codeOptions) {
            // CHOICE tag 0 carries Data and tag 1 carries one result byte. Only Success selects
            // tag 0. An instance built with the error constructor and Success encodes tag 0
            // followed by the DontCare value.
            if (Result == DataAccessResult.Success) {
                AxdrHelper.EncodeUInt8(0, buf);
                Value.Encode(buf, codeOptions);
            } else {
                AxdrHelper.EncodeUInt8(1, buf);
                AxdrHelper.EncodeUInt8((Byte)Result, buf);
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            Encode(stream, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(System.IO.Stream stream, Data.CodeOptions codeOptions) {
            if (Result == DataAccessResult.Success) {
                AxdrHelper.EncodeUInt8(0, stream);
                Value.Encode(stream, codeOptions);
            } else {
                AxdrHelper.EncodeUInt8(1, stream);
                AxdrHelper.EncodeUInt8((Byte)Result, stream);
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <returns>A-XDR representation.</returns>
        public Byte[] Encode() {
            List<Byte> buf = new List<Byte>();
            Encode(buf);
            return buf.ToArray();
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="codeOptions">Options.</param>
        /// <returns>A-XDR representation.</returns>
        public Byte[] Encode(Data.CodeOptions codeOptions) {
            List<Byte> buf = new List<Byte>();
            Encode(buf, codeOptions);
            return buf.ToArray();
        }
        /// <summary>
        /// Decode A-XDR representation into GetDataResult.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded GetDataResult.</returns>
        public static GetDataResult Decode(ref List<Byte>.Enumerator en) {
            // The enumerator is a struct passed by ref, so reads here advance the caller's
            // position. Passing a copy would leave the caller before the consumed bytes.
            switch (AxdrHelper.DecodeUInt8(ref en)) {
                case 0: // Data
                    return new GetDataResult(Data.Decode(ref en));
                case 1: // DataAccessResult
                    // Any byte is cast to DataAccessResult without checking that it names a
                    // member.
                    return new GetDataResult((DataAccessResult)AxdrHelper.DecodeUInt8(ref en));
                default:
                    throw new CosemException("Invalid GetDataResult tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into GetDataResult.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded GetDataResult.</returns>
        public static GetDataResult Decode(System.IO.Stream stream) {
            switch (AxdrHelper.DecodeUInt8(stream)) {
                case 0: // Data
                    return new GetDataResult(Data.Decode(stream));
                case 1: // DataAccessResult
                    return new GetDataResult((DataAccessResult)AxdrHelper.DecodeUInt8(stream));
                default:
                    throw new CosemException("Invalid GetDataResult tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into GetDataResult.
        /// </summary>
        /// <param name="bytes">An enumerable of the Byte class as input.</param>
        /// <returns>Decoded GetDataResult.</returns>
        public static GetDataResult Decode(IEnumerable<Byte> bytes) {
            // The input is copied into a list, and one GetDataResult is read from its start. Bytes
            // after it are not examined.
            List<Byte> buf = new List<byte>(bytes);
            List<Byte>.Enumerator en = buf.GetEnumerator();
            return Decode(ref en);
        }
    }

    /// <summary>
    /// Response to an invocation.
    /// </summary>
    public struct ActionResponseWithOptionalData {
        /// <summary>
        /// Action result.
        /// </summary>
        public ActionResult Result;
        /// <summary>
        /// Optional response data value.
        /// </summary>
        public GetDataResult? ReturnParameters;
        /// <summary>
        /// Used to signal success or failure without response data
        /// </summary>
        /// <param name="result">Action result.</param>
        public ActionResponseWithOptionalData(ActionResult result) {
            Result = result;
            ReturnParameters = null;
        }
        /// <summary>
        /// Used to signal success with response data.
        /// </summary>
        /// <param name="returnParameters">Response data.</param>
        public ActionResponseWithOptionalData(GetDataResult returnParameters) {
            // Only this constructor fixes Result to Success. The two-argument form lets a failure
            // carry return parameters too.
            Result = ActionResult.Success;
            ReturnParameters = returnParameters;
        }
        /// <summary>
        /// Used to signal failure or success with response data.
        /// </summary>
        /// <param name="result">Action result.</param>
        /// <param name="returnParameters">Response data.</param>
        public ActionResponseWithOptionalData(ActionResult result, GetDataResult returnParameters) {
            Result = result;
            ReturnParameters = returnParameters;
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            string indent = new string('\t', level);
            // ReturnParameters is a Nullable<GetDataResult>. Its Value is the wrapped struct,
            // which is only safe to read after this null check.
            if (ReturnParameters != null) {
                // Example at level 1 with parameters: "\tActionResult = Success", "\t{", the
                // parameters at level 2, "\t}". Doubled braces in the format string produce
                // literal braces.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}ActionResult = {1}{3}{0}{{{3}{2}{3}{0}}}",
                    indent,
                    Result,
                    ReturnParameters.Value.ToString(level + 1),
                    Environment.NewLine);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0}ActionResult = {1}", indent, Result);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            Encode(buf, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Output buffer.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(List<Byte> buf, Data.CodeOptions codeOptions) {
            AxdrHelper.EncodeUInt8((Byte)Result, buf);
            // Presence flag: true exactly when ReturnParameters is set. Decode reads this flag to
            // decide whether a GetDataResult follows, so flag and body must be written together.
            AxdrHelper.EncodeBool(ReturnParameters != null, buf);
            if (ReturnParameters != null) {
                ReturnParameters.Value.Encode(buf, codeOptions);
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            Encode(stream, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(System.IO.Stream stream, Data.CodeOptions codeOptions) {
            AxdrHelper.EncodeUInt8((Byte)Result, stream);
            AxdrHelper.EncodeBool(ReturnParameters != null, stream);
            if (ReturnParameters != null) {
                ReturnParameters.Value.Encode(stream, codeOptions);
            }
        }
        /// <summary>
        /// Decode A-XDR representation into ActionResponseWithOptionalData.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded ActionResponseWithOptionalData.</returns>
        public static ActionResponseWithOptionalData Decode(ref List<Byte>.Enumerator en) {
            // Result byte first, then the presence flag, then the optional GetDataResult, matching
            // Encode. The result byte is cast without range checking.
            ActionResult result = (ActionResult)AxdrHelper.DecodeUInt8(ref en);
            if (!AxdrHelper.DecodeBool(ref en)) {
                return new ActionResponseWithOptionalData(result);
            }
            return new ActionResponseWithOptionalData(result, GetDataResult.Decode(ref en));
        }
        /// <summary>
        /// Decode A-XDR representation into ActionResponseWithOptionalData.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded ActionResponseWithOptionalData.</returns>
        public static ActionResponseWithOptionalData Decode(System.IO.Stream stream) {
            ActionResult result = (ActionResult)AxdrHelper.DecodeUInt8(stream);
            if (!AxdrHelper.DecodeBool(stream)) {
                return new ActionResponseWithOptionalData(result);
            }
            return new ActionResponseWithOptionalData(result, GetDataResult.Decode(stream));
        }
    }

    /// <summary>
    /// Lightweight structure used a part of the xDLMS APDU message fields.
    /// It represents the access method for a single data variable.
    /// </summary>
    public struct AccessResponseSpecification {
        /// <summary>
        /// The sub type of the AccessResponseSpecification.
        /// </summary>
        public readonly SubType ASubType;
        /// <summary>
        /// DataAccessResult or ActionResult depending on the sub-type.
        /// </summary>
        public byte Result;
        /// <summary>
        /// Initializes a new AccessResponseSpecification instance.
        /// </summary>
        /// <param name="aSubType">Sub type.</param>
        /// <param name="result">Access result.</param>
        public AccessResponseSpecification(SubType aSubType, byte result) {
            this.ASubType = aSubType;
            this.Result = result;
        }
        /// <summary>
        /// Make access response to Get-Request.
        /// </summary>
        /// <param name ="result">The dala access result.</param>
        /// <returns>Access request specification.</returns>
        public static AccessResponseSpecification MakeGet(DataAccessResult result) {
            // Result holds either a DataAccessResult or an ActionResult as a raw byte. The sub
            // type says which, and ToString casts it back accordingly.
            return new AccessResponseSpecification(SubType.Get, (byte)result);
        }
        /// <summary>
        /// Make access request to Set-Request.
        /// </summary>
        /// <param name ="result">The dala access result.</param>
        /// <returns>Access request specification.</returns>
        public static AccessResponseSpecification MakeSet(DataAccessResult result) {
            return new AccessResponseSpecification(SubType.Set, (byte)result);
        }
        /// <summary>
        /// Make access request to Action-Request.
        /// </summary>
        /// <param name ="result">The action result.</param>
        /// <returns>Access request specification.</returns>
        public static AccessResponseSpecification MakeAction(ActionResult result) {
            return new AccessResponseSpecification(SubType.Action, (byte)result);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            string indent = new string('\t', level);
            switch (ASubType) {
                case SubType.Get:
                case SubType.Set:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}{1}: {2}",
                        indent,
                        ASubType,
                        (DataAccessResult)Result);
                case SubType.Action:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}{1}: {2}",
                        indent,
                        ASubType,
                        (ActionResult)Result);
            }
            // Fallback for sub types without a case: the raw Result byte is printed, since it
            // cannot be read as either result enum.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}: {2}",
                indent,
                ASubType,
                Result);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            // Two bytes on the wire: sub type, then result, in the order Decode reads them.
            AxdrHelper.EncodeUInt8((Byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(Result, buf);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            AxdrHelper.EncodeUInt8((Byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(Result, stream);
        }
        /// <summary>
        /// Decode A-XDR representation into AccessResponseSpecification.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded AccessResponseSpecification.</returns>
        public static AccessResponseSpecification Decode(ref List<Byte>.Enumerator en) {
            // The sub type byte is not validated here, unlike the request decoder. An undefined
            // value is kept as is, and ToString then prints Result as a plain number.
            var aSubType = AxdrHelper.DecodeUInt8(ref en);
            Byte result = AxdrHelper.DecodeUInt8(ref en);
            return new AccessResponseSpecification((SubType)aSubType, result);
        }
        /// <summary>
        /// Decode A-XDR representation into AccessResponseSpecification.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded AccessResponseSpecification.</returns>
        public static AccessResponseSpecification Decode(System.IO.Stream stream) {
            var aSubType = AxdrHelper.DecodeUInt8(stream);
            Byte result = AxdrHelper.DecodeUInt8(stream);
            return new AccessResponseSpecification((SubType)aSubType, result);
        }
        /// <summary>
        /// Class_tpyes as defined in A-XDR.
        /// </summary>
        public enum SubType : byte {
            /// <summary>
            /// [1] Get-Request.
            /// </summary>
            Get = 1,
            /// <summary>
            /// [2] Set-Request.
            /// </summary>
            Set = 2,
            /// <summary>
            /// [3] Action-Request.
            /// </summary>
            Action = 3,
        }
    }

    /// <summary>
    /// Description of an element in the RequestedAttributes field in the xDLMS InitiateRequest APDU.
    /// </summary>
    public struct ProfileRangeDescriptor {
        /// <summary>
        /// Value associated with this type of access.
        /// </summary>
        public const byte ACCESS_SELECTOR = 1;
        /// <summary>
        /// Restricting object clock.
        /// </summary>
        public CaptureObjectDefinition RestrictingObject;
        /// <summary>
        /// To time.
        /// </summary>
        public Data FromValue;
        /// <summary>
        /// To time.
        /// </summary>
        public Data ToValue;
        /// <summary>
        /// Object definitions to return. Empty list means return all.
        /// Empty element means return all.
        /// </summary>
        public List<CaptureObjectDefinition> SelectedValues;
        /// <summary>
        /// Initialize Profile Range Descriptor.
        /// </summary>
        /// <param name="restrictingObject">Restricting object.</param>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">To value.</param>
        /// <param name="selectedValues">Objects to return.</param>
        public ProfileRangeDescriptor(
            CaptureObjectDefinition restrictingObject,
            Data fromValue,
            Data toValue,
            List<CaptureObjectDefinition> selectedValues) {
            // The list reference is stored as given, not copied. Convenience constructors pass a
            // new empty list, and the DateTime and CosemDateTime ones fix the restricting object
            // to the clock time definition, wrapping each bound in a DateTime-tagged Data.
            RestrictingObject = restrictingObject;
            FromValue = fromValue;
            ToValue = toValue;
            SelectedValues = selectedValues;
        }
        /// <summary>
        /// Initialize Profile Range Descriptor w/o specification of objects to return.
        /// </summary>
        /// <param name="restrictingObject">Restricting object.</param>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">To value.</param>
        public ProfileRangeDescriptor(
            CaptureObjectDefinition restrictingObject,
            Data fromValue,
            Data toValue)
            : this(restrictingObject, fromValue, toValue, new List<CaptureObjectDefinition>()) {
        }
        /// <summary>
        /// Initialize Profile Range Descriptor using Clock type time for range restriction.
        /// </summary>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">From value.</param>
        /// <param name="selectedValues">Objects to return.</param>
        public ProfileRangeDescriptor(
            DateTime fromValue,
            DateTime toValue,
            List<CaptureObjectDefinition> selectedValues)
            : this(
                StandardObjects.CaptureObjectDefinitions.ClockTime,
                new Data(Data.Tag.DateTime, new CosemDateTime(fromValue)),
                new Data(Data.Tag.DateTime, new CosemDateTime(toValue)),
                selectedValues) {
        }
        /// <summary>
        /// Initialize Profile Range Descriptor using Clock type time for range restriction,
        /// no specification of objects to return.
        /// </summary>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">From value.</param>
        public ProfileRangeDescriptor(
            DateTime fromValue,
            DateTime toValue)
            : this(fromValue, toValue, new List<CaptureObjectDefinition>()) {
        }
        /// <summary>
        /// Initialize Profile Range Descriptor using Clock type time for range restriction.
        /// </summary>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">From value.</param>
        /// <param name="selectedValues">Objects to return.</param>
        public ProfileRangeDescriptor(
            CosemDateTime fromValue,
            CosemDateTime toValue,
            List<CaptureObjectDefinition> selectedValues)
            : this(
                StandardObjects.CaptureObjectDefinitions.ClockTime,
                new Data(Data.Tag.DateTime, fromValue),
                new Data(Data.Tag.DateTime, toValue),
                selectedValues) {
        }
        /// <summary>
        /// Initialize Profile Range Descriptor using Clock type time for range restriction,
        /// no specification of objects to return.
        /// </summary>
        /// <param name="fromValue">From value.</param>
        /// <param name="toValue">From value.</param>
        public ProfileRangeDescriptor(
            CosemDateTime fromValue,
            CosemDateTime toValue)
            : this(fromValue, toValue, new List<CaptureObjectDefinition>()) {
        }
        /// <summary>
        /// Create a Data object for encoding this object in an xDLMS APDU.
        /// </summary>
        /// <returns>A Data object representing this object.</returns>
        public Data ToData() {
            // Layout: structure of four elements, with the access selector itself not included.
            // The caller pairs this Data with ACCESS_SELECTOR (1) when building a selective
            // access.
            Data data = new Data(Data.Tag.Structure);
            data.Structure.Add(RestrictingObject.ToData());
            data.Structure.Add(FromValue);
            data.Structure.Add(ToValue);
            data.Structure.Add(new Data(Data.Tag.Array));
            // A null SelectedValues is encoded as an empty array, so null and empty look the same
            // on the wire. Per the field comment, both mean "return all".
            if (SelectedValues != null) {
                foreach (CaptureObjectDefinition item in SelectedValues) {
                    // Index 3 is the array added just above. The Add order (restricting object,
                    // from, to, selected values) fixes these positions and must not be changed
                    // without updating this index, FromData and IsProfileRangeDescriptor.
                    data.Structure[3].Array.Add(item.ToData());
                }
            }
            return data;
        }
        /// <summary>
        /// Constructs a ProfileRangeDescriptor object from a Data descriptor obtained in an xDLMS APDU.
        /// </summary>
        /// <param name="data">Byte array obtained from an xDLMS APDU.</param>
        /// <returns>Constructed CaptureObjectDefinition.</returns>
        public static ProfileRangeDescriptor FromData(Data data) {
            // The three-argument constructor supplies a fresh empty list, so the Add calls below
            // never hit null. No shape check is done here. Run IsProfileRangeDescriptor first, or
            // out-of-range indexes and wrong tags surface from the Data accessors.
            ProfileRangeDescriptor rowDescriptor = new ProfileRangeDescriptor(
                CaptureObjectDefinition.FromData(data.Structure[0]),
                data.Structure[1],
                data.Structure[2]);
            foreach (Data item in data.Structure[3].Array) {
                rowDescriptor.SelectedValues.Add(CaptureObjectDefinition.FromData(item));
            }
            return rowDescriptor;
        }
        /// <summary>
        /// Check of a Data instance is a ProfileRangeDescriptor element.
        /// </summary>
        /// <param name="data">Data object to check.</param>
        /// <returns>True if data is a CaptureObjectDefinition.</returns>
        public static bool IsProfileRangeDescriptor(Data data) {
            // CosemTag is tested first so that Structure is only read on a structure. The count is
            // tested before any index is used. From and to values are accepted with any tag; only
            // the restricting object, the count and the selected-values array are examined.
            if (data.CosemTag != Data.Tag.Structure
                || data.Structure.Count != 4
                || !CaptureObjectDefinition.IsCaptureObjectDefinition(data.Structure[0])
                || data.Structure[3].CosemTag != Data.Tag.Array) {
                return false;
            }
            // An empty array passes. Any element that is not a capture object definition rejects
            // the whole descriptor.
            foreach (Data item in data.Structure[3].Array) {
                if (!CaptureObjectDefinition.IsCaptureObjectDefinition(item)) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Description of an element in the RequestedAttributes field in the xDLMS InitiateRequest APDU.
    /// </summary>
    public struct ProfileEntryDescriptor {
        /// <summary>
        /// Value associated with this type of access.
        /// </summary>
        public const byte ACCESS_SELECTOR = 2;
        /// <summary>
        /// To time.
        /// </summary>
        public UInt32 FromEntry;
        /// <summary>
        /// To time.
        /// </summary>
        public UInt32 ToEntry;
        /// <summary>
        /// Selected values from.
        /// </summary>
        public UInt16 FromSelectedValue;
        /// <summary>
        /// Selected values to.
        /// </summary>
        public UInt16 ToSelectedValue;
        /// <summary>
        /// Initialize Profile Entry Descriptor.
        /// </summary>
        /// <param name="fromEntry">From entry.</param>
        /// <param name="toEntry">To entry.</param>
        /// <param name="fromSelectedValue">From selected value.</param>
        /// <param name="toSelectedValue">To selected value.</param>
        public ProfileEntryDescriptor(
            UInt32 fromEntry,
            UInt32 toEntry,
            UInt16 fromSelectedValue,
            UInt16 toSelectedValue) {
            FromEntry = fromEntry;
            ToEntry = toEntry;
            FromSelectedValue = fromSelectedValue;
            ToSelectedValue = toSelectedValue;
        }
        /// <summary>
        /// Create a Data object for encoding this object in an xDLMS APDU.
        /// </summary>
        /// <returns>A Data object representing this object.</returns>
        public Data ToData() {
            // Four fixed-type elements. The entry bounds are 32-bit and the selected-value bounds
            // 16-bit, matching the field types, so no range check is needed. This Data is paired
            // with ACCESS_SELECTOR (2).
            return new Data(Data.Tag.Structure) {
                Structure = {
                    new Data(Data.Tag.DoubleLongUnsigned, FromEntry),
                    new Data(Data.Tag.DoubleLongUnsigned, ToEntry),
                    new Data(Data.Tag.LongUnsigned, FromSelectedValue),
                    new Data(Data.Tag.LongUnsigned, ToSelectedValue)
                }
            };
        }
        /// <summary>
        /// Constructs a ProfileEntryDescriptor object from a Data descriptor obtained in an xDLMS APDU.
        /// </summary>
        /// <param name="data">Byte array obtained from an xDLMS APDU.</param>
        /// <returns>Constructed CaptureObjectDefinition.</returns>
        public static ProfileEntryDescriptor FromData(Data data) {
            // Assumes the layout written by ToData: two double-long-unsigned entries, then two
            // long-unsigned selected-value bounds. Check with IsProfileEntryDescriptor first.
            return new ProfileEntryDescriptor(
                data.Structure[0].DoubleLongUnsigned,
                data.Structure[1].DoubleLongUnsigned,
                data.Structure[2].LongUnsigned,
                data.Structure[3].LongUnsigned);
        }
        /// <summary>
        /// Check of a Data instance is a ProfileEntryDescriptor element.
        /// </summary>
        /// <param name="data">Data object to check.</param>
        /// <returns>True if data is a CaptureObjectDefinition.</returns>
        public static bool IsProfileEntryDescriptor(Data data) {
            // The && chain stops at the first false, so the count check guards the four index
            // reads. The tags checked here are exactly the accessors FromData uses.
            return data.CosemTag == Data.Tag.Structure
                && data.Structure.Count == 4
                && data.Structure[0].CosemTag == Data.Tag.DoubleLongUnsigned
                && data.Structure[1].CosemTag == Data.Tag.DoubleLongUnsigned
                && data.Structure[2].CosemTag == Data.Tag.LongUnsigned
                && data.Structure[3].CosemTag == Data.Tag.LongUnsigned;
        }
    }

    /// <summary>
    /// Information about a data block transmitted from the server to the client.
    /// </summary>
    public struct DatablockG {
        /// <summary>
        /// Flag that indicates if this is the last block.
        /// </summary>
        public bool IsLastBlock;
        /// <summary>
        /// Block number starting from 1.
        /// </summary>
        public UInt32 BlockNumber;
        /// <summary>
        /// Transfer result.
        /// </summary>
        public DataAccessResult Result;
        /// <summary>
        /// Raw data.
        /// </summary>
        public List<Byte> RawData;
        /// <summary>
        /// Used for signalling an error.
        /// </summary>
        /// <param name="isLastBlock">True if this is the last block.</param>
        /// <param name="blockNumber">Block number starting from 1.</param>
        /// <param name="result">Transfer error.</param>
        public DatablockG(bool isLastBlock, UInt32 blockNumber, DataAccessResult result) {
            IsLastBlock = isLastBlock;
            BlockNumber = blockNumber;
            Result = result;
            // The error form always holds an empty list, so Count in ToString works and a success
            // re-encoding would write length 0.
            RawData = new List<Byte>();
        }
        /// <summary>
        /// Used to signal success.
        /// </summary>
        /// <param name="isLastBlock">True if this is the last block.</param>
        /// <param name="blockNumber">Block number starting from 1.</param>
        /// <param name="rawData">Raw data.</param>
        public DatablockG(bool isLastBlock, UInt32 blockNumber, List<Byte> rawData) {
            IsLastBlock = isLastBlock;
            BlockNumber = blockNumber;
            Result = DataAccessResult.Success;
            // The caller's list is stored by reference. Later changes to that list show up in this
            // block.
            RawData = rawData;
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            // Example for a last block 3 holding 0x01 and 0xAB: "Block 3 (last)", "Data length =
            // 2", "[ 01 AB ]". On failure the last line is the result name instead of the bytes.
            string indent = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(indent);
            sb.Append("Block ");
            sb.Append(BlockNumber);
            if (IsLastBlock) {
                sb.Append(" (last)");
            }
            sb.AppendLine();
            sb.Append(indent);
            sb.Append("Data length = ");
            sb.Append(RawData.Count);
            sb.AppendLine();
            if (Result != DataAccessResult.Success) {
                sb.Append(indent);
                sb.Append(Result);
            } else {
                sb.Append(indent);
                sb.Append("[ ");
                foreach (Byte b in RawData) {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.Append(']');
            }
            return sb.ToString();
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            AxdrHelper.EncodeBool(IsLastBlock, buf);
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
            // CHOICE after the block number: tag 0 followed by a length-prefixed octet string on
            // success, tag 1 followed by one result byte otherwise. Decode relies on these two tag
            // values.
            if (Result == DataAccessResult.Success) {
                AxdrHelper.EncodeUInt8(0, buf);
                // A null RawData is written as length 0. Decoding it yields an empty list, never
                // null.
                if (RawData == null) {
                    AxdrHelper.EncodeLength(0, buf);
                } else {
                    AxdrHelper.EncodeLength(RawData.Count, buf);
                    foreach (Byte b in RawData) {
                        AxdrHelper.EncodeUInt8(b, buf);
                    }
                }
            } else {
                AxdrHelper.EncodeUInt8(1, buf);
                AxdrHelper.EncodeUInt8((Byte)Result, buf);
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            AxdrHelper.EncodeBool(IsLastBlock, stream);
            AxdrHelper.EncodeUInt32(BlockNumber, stream);
            if (Result == DataAccessResult.Success) {
                AxdrHelper.EncodeUInt8(0, stream);
                if (RawData == null) {
                    AxdrHelper.EncodeLength(0, stream);
                } else {
                    AxdrHelper.EncodeLength(RawData.Count, stream);
                    foreach (Byte b in RawData) {
                        AxdrHelper.EncodeUInt8(b, stream);
                    }
                }
            } else {
                AxdrHelper.EncodeUInt8(1, stream);
                AxdrHelper.EncodeUInt8((Byte)Result, stream);
            }
        }
        /// <summary>
        /// Decode A-XDR representation into DatablockG.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded DatablockG.</returns>
        public static DatablockG Decode(ref List<Byte>.Enumerator en) {
            // Read order is flag, block number, choice tag, matching Encode. The stream overload
            // below must follow the same order.
            Boolean isLastBlock = AxdrHelper.DecodeBool(ref en);
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(ref en);
            Byte tag = AxdrHelper.DecodeUInt8(ref en);
            switch (tag) {
                case 0: { // OctetString
                        // Bytes are read one at a time up to the decoded length. A length larger
                        // than the remaining input fails inside DecodeUInt8, not here.
                        Int32 length = AxdrHelper.DecodeLength(ref en);
                        List<Byte> rawData = new List<Byte>();
                        for (Int32 i = 0; i < length; i++) {
                            rawData.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        return new DatablockG(isLastBlock, blockNumber, rawData);
                    }
                case 1: { // DataAccessResult
                        // Any byte is cast to DataAccessResult without checking that it names a
                        // member.
                        DataAccessResult error = (DataAccessResult)AxdrHelper.DecodeUInt8(ref en);
                        return new DatablockG(isLastBlock, blockNumber, error);
                    }
                default:
                    throw new CosemException("Invalid tag");
            }
        }
        /// <summary>
        /// Decode A-XDR representation into DatablockG.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded DatablockG.</returns>
        public static DatablockG Decode(System.IO.Stream stream) {
            Boolean isLastBlock = AxdrHelper.DecodeBool(stream);
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(stream);
            Byte tag = AxdrHelper.DecodeUInt8(stream);
            switch (tag) {
                case 0: { // OctetString
                        Int32 length = AxdrHelper.DecodeLength(stream);
                        List<Byte> rawData = new List<Byte>();
                        for (Int32 i = 0; i < length; i++) {
                            rawData.Add(AxdrHelper.DecodeUInt8(stream));
                        }
                        return new DatablockG(isLastBlock, blockNumber, rawData);
                    }
                case 1: { // DataAccessResult
                        DataAccessResult error = (DataAccessResult)AxdrHelper.DecodeUInt8(stream);
                        return new DatablockG(isLastBlock, blockNumber, error);
                    }
                default:
                    throw new CosemException("Invalid tag");
            }
        }
    }

    /// <summary>
    /// Information about a data block transmitted from the client to the server.
    /// </summary>
    public struct DatablockSA {
        /// <summary>
        /// Flag that indicates if this is the last block.
        /// </summary>
        public bool IsLastBlock;
        /// <summary>
        /// Block number starting from 1.
        /// </summary>
        public UInt32 BlockNumber;
        /// <summary>
        /// Raw data.
        /// </summary>
        public List<Byte> RawData;
        /// <summary>
        /// Used to initialize a block to send.
        /// </summary>
        /// <param name="isLastBlock">True if this is the last block.</param>
        /// <param name="blockNumber">Block number starting from 1.</param>
        /// <param name="rawData">Raw data.</param>
        public DatablockSA(bool isLastBlock, UInt32 blockNumber, List<Byte> rawData) {
            IsLastBlock = isLastBlock;
            BlockNumber = blockNumber;
            RawData = rawData;
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            // Same layout as DatablockG.ToString, without the result line.
            string indent = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(indent);
            sb.Append("Block ");
            sb.Append(BlockNumber);
            if (IsLastBlock) {
                sb.Append(" (last)");
            }
            sb.AppendLine();
            sb.Append(indent);
            sb.Append("Data length = ");
            sb.Append(RawData.Count);
            sb.AppendLine();
            sb.Append(indent);
            sb.Append("[ ");
            foreach (Byte b in RawData) {
                sb.AppendFormat("{0:X2} ", b);
            }
            sb.Append(']');
            return sb.ToString();
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            // Unlike DatablockG, there is no result CHOICE: the length-prefixed data follows the
            // block number directly. The two layouts are not interchangeable.
            AxdrHelper.EncodeBool(IsLastBlock, buf);
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
            // A null RawData is written as an empty octet string. Decode always returns a non-null
            // list.
            if (RawData == null) {
                AxdrHelper.EncodeLength(0, buf);
            } else {
                AxdrHelper.EncodeLength(RawData.Count, buf);
                foreach (Byte b in RawData) {
                    AxdrHelper.EncodeUInt8(b, buf);
                }
            }
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            AxdrHelper.EncodeBool(IsLastBlock, stream);
            AxdrHelper.EncodeUInt32(BlockNumber, stream);
            if (RawData == null) {
                AxdrHelper.EncodeLength(0, stream);
            } else {
                AxdrHelper.EncodeLength(RawData.Count, stream);
                foreach (Byte b in RawData) {
                    AxdrHelper.EncodeUInt8(b, stream);
                }
            }
        }
        /// <summary>
        /// Decode A-XDR representation into DatablockSA.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded DatablockSA.</returns>
        public static DatablockSA Decode(ref List<Byte>.Enumerator en) {
            Boolean isLastBlock = AxdrHelper.DecodeBool(ref en);
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(ref en);
            // Same field order as Encode. A length beyond the remaining input fails in
            // DecodeUInt8.
            int length = AxdrHelper.DecodeLength(ref en);
            List<Byte> rawData = new List<Byte>();
            for (Int32 i = 0; i < length; i++) {
                rawData.Add(AxdrHelper.DecodeUInt8(ref en));
            }
            return new DatablockSA(isLastBlock, blockNumber, rawData);
        }
        /// <summary>
        /// Decode A-XDR representation into DatablockSA.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded DatablockSA.</returns>
        public static DatablockSA Decode(System.IO.Stream stream) {
            Boolean isLastBlock = AxdrHelper.DecodeBool(stream);
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(stream);
            int length = AxdrHelper.DecodeLength(stream);
            List<Byte> rawData = new List<Byte>();
            for (Int32 i = 0; i < length; i++) {
                rawData.Add(AxdrHelper.DecodeUInt8(stream));
            }
            return new DatablockSA(isLastBlock, blockNumber, rawData);
        }
    }
    
    /// <summary>
    /// Parameterized access specification.
    /// </summary>
    public struct ParameterizedAccess {
        /// <summary>
        /// Logical name of the profile generic object.
        /// </summary>
        public Int16 VariableName;
        /// <summary>
        /// Selector that indicate what is in the Parameters data value.
        /// </summary>
        public UInt8 Selector;
        /// <summary>
        /// Parameters of the access, the type depends on the Selector value.
        /// </summary>
        public Data Parameter;
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="variableName">Logical name of the profile generic object.</param>
        /// <param name="selector">Selector.</param>
        /// <param name="parameter">Parameter of the access.</param>
        public ParameterizedAccess(
            Int16 variableName,
            UInt8 selector,
            Data parameter) {
            VariableName = variableName;
            Selector = selector;
            Parameter = parameter;
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <returns>Verbose description of this object.</returns>
        public override string ToString() {
            return ToString(0);
        }
        /// <summary>
        /// Debugging helper.
        /// </summary>
        /// <param name="level">Level of indentation.</param>
        /// <returns>Verbose description of this object.</returns>
        public string ToString(Int32 level) {
            string indent = new string('\t', level);
            // Example at level 0 with VariableName 16 and Selector 1: "VariableName = 16", "{",
            // "\tSelector = 1", the parameter at level 1, "}".
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}VariableName = {1}{4}" +
                "{0}{{{4}{0}\tSelector = {2}{4}{3}{4}{0}}}",
                indent,
                VariableName,
                Selector,
                Parameter.ToString(level + 1),
                Environment.NewLine);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        public void Encode(List<Byte> buf) {
            Encode(buf, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="buf">Buffer to encode to.</param>
        /// <param name="codeOptions">Options used for encoding.</param>
        public void Encode(List<Byte> buf, Data.CodeOptions codeOptions) {
            // Order is variable name (signed 16-bit), selector byte, then the Data parameter.
            // Decode reads them in the same order.
            AxdrHelper.EncodeInt16(VariableName, buf);
            AxdrHelper.EncodeUInt8(Selector, buf);
            Parameter.Encode(buf, codeOptions);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        public void Encode(System.IO.Stream stream) {
            Encode(stream, Data.CodeOptions.None);
        }
        /// <summary>
        /// Encode in A-XDR format.
        /// </summary>
        /// <param name="stream">Output stream.</param>
        /// <param name="codeOptions">Options.</param>
        public void Encode(System.IO.Stream stream, Data.CodeOptions codeOptions) {
            AxdrHelper.EncodeInt16(VariableName, stream);
            AxdrHelper.EncodeUInt8(Selector, stream);
            Parameter.Encode(stream, codeOptions);
        }
        /// <summary>
        /// Decode A-XDR representation into ParameterizedAccess.
        /// </summary>
        /// <param name="en">Input enumerator.</param>
        /// <returns>Decoded ParameterizedAccess.</returns>
        public static ParameterizedAccess Decode(ref List<Byte>.Enumerator en) {
            // Same order as Encode. Parameter is decoded as a full Data, so its own tag decides
            // how many bytes follow.
            Int16 variableName = AxdrHelper.DecodeInt16(ref en);
            Byte selector = AxdrHelper.DecodeUInt8(ref en);
            Data parameter = Data.Decode(ref en);
            return new ParameterizedAccess(variableName, selector, parameter);
        }
        /// <summary>
        /// Decode A-XDR representation into ParameterizedAccess.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        /// <returns>Decoded ParameterizedAccess.</returns>
        public static ParameterizedAccess Decode(System.IO.Stream stream) {
            Int16 variableName = AxdrHelper.DecodeInt16(stream);
            Byte selector = AxdrHelper.DecodeUInt8(stream);
            Data parameter = Data.Decode(stream);
            return new ParameterizedAccess(variableName, selector, parameter);
        }
    }
}
