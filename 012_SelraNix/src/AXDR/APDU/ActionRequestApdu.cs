/*
 * Models the ACTION.request family of long-name COSEM APDUs as an abstract base whose concrete
 * subclasses are selected by a subtype tag. Decoding enters through either InternalDecode
 * overload, which reads the tag and hands the rest of the input to the matching subclass decoder.
 * Building goes the other way: MakeApdu checks its input and returns a Normal APDU for one method
 * or a WithList APDU for several. The Get accessors turn either of those two shapes back into flat
 * lists or method/parameter pairs, and throw for every other subtype.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// Base class for cosem ACTION.request APDU
    /// </summary>
    public abstract class ActionRequestApdu : CosemApduLn
    {
        /// <summary>
        /// Enumerates apdu subtypes for ACTION.request
        /// </summary>
        public enum SubType : byte
        {
            /// <summary>
            /// The numeric values are the subtype tags that InternalDecode matches, so changing one
            /// changes which subclass a received tag decodes to.
            /// </summary>
            [CosemApduCode(APDUString = "ACTION_REQUEST_NORMAL")]
            Normal = 1, // ACTION_REQUEST_NORMAL
            [CosemApduCode(APDUString = "ACTION_REQUEST_NEXT_PBLOCK")]
            NextPblock = 2, // ACTION_REQUEST_NEXT_PBLOCK
            [CosemApduCode(APDUString = "ACTION_REQUEST_WITH_LIST")]
            WithList = 3, // ACTION_REQUEST_WITH_LIST
            [CosemApduCode(APDUString = "ACTION_REQUEST_WITH_FIRST_PBLOCK")]
            WithFirstPblock = 4, // ACTION_REQUEST_WITH_FIRST_PBLOCK
            [CosemApduCode(APDUString = "ACTION_REQUEST_WITH_LIST_AND_FIRST_PBLOCK")]
            WithListAndFirstPblock = 5, //ACTION_REQUEST_WITH_LIST_AND_FIRST_PBLOCK
            [CosemApduCode(APDUString = "ACTION_REQUEST_WITH_PBLOCK")]
            WithPblock = 6 //ACTION_REQUEST_WITH_PBLOCK
        }

        /// <summary>
        /// Gets the APDU subtype of a ACTION.request
        /// </summary>
        public abstract SubType ASubType { get; }

        /// <summary>
        /// Gets the APDU type of a ACTION.request
        /// </summary>
        public override ApduType Type
        {
            // The value is the same for every subclass, so subclasses differ only through
            // ASubType.
            get
            {
                return ApduType.ActionRequest;
            }
        }

        /// <summary>
        /// List&lt;Byte&gt;.Enumerator is a struct, so it is passed by ref: the tag read here and
        /// the body read by the subclass decoder both advance the caller's own position, and the
        /// caller resumes after the whole APDU.
        /// </summary>
        internal static ActionRequestApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            // The cast itself never fails: a tag of 0 or 7 becomes an undefined SubType value,
            // matches no case and reaches the default branch, which throws CosemException.
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {
                case SubType.Normal:
                    return ActionRequestNormalApdu.InternalDecode(ref en);
                case SubType.NextPblock:
                    return ActionRequestNextPblockApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return ActionRequestWithListApdu.InternalDecode(ref en);
                case SubType.WithFirstPblock:
                    return ActionRequestWithFirstPblockApdu.InternalDecode(ref en);
                case SubType.WithListAndFirstPblock:
                    return ActionRequestWithListAndFirstPblockApdu.InternalDecode(ref en);
                case SubType.WithPblock:
                    return ActionRequestWithPblockApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        /// <summary>
        /// Stream form of the same dispatch: the subtype tag is consumed from the stream first,
        /// then the subclass reads its body from where the tag ended.
        /// </summary>
        internal static ActionRequestApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                    return ActionRequestNormalApdu.InternalDecode(stream);
                case SubType.NextPblock:
                    return ActionRequestNextPblockApdu.InternalDecode(stream);
                case SubType.WithList:
                    return ActionRequestWithListApdu.InternalDecode(stream);
                case SubType.WithFirstPblock:
                    return ActionRequestWithFirstPblockApdu.InternalDecode(stream);
                case SubType.WithListAndFirstPblock:
                    return ActionRequestWithListAndFirstPblockApdu.InternalDecode(stream);
                case SubType.WithPblock:
                    return ActionRequestWithPblockApdu.InternalDecode(stream);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        /// <summary>
        /// XORs the subtype's hash into the base class hash, so the subtype takes part in hashing
        /// alongside whatever the base covers.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ ASubType.GetHashCode();
        }

        /// <summary>
        /// Factory method for apdus that needs list of methods and list of invocation parameters
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="methods"/> or <paramref name="invocationParameters"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="methods"/>.count is 0 or  <paramref name="methods"/>.count != <paramref name="invocationParameters"/>.count.</exception>
        public static ActionRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<MethodDescriptor> methods, ICollection<Data> invocationParameters)
        {
            // Both null checks come before any Count access, so a null argument gives
            // ArgumentNullException rather than a NullReferenceException.
            if (methods == null)
                throw new ArgumentNullException("methods");

            if (invocationParameters == null)
                throw new ArgumentNullException("invocationParameters");

            if (methods.Count == 0)
                throw new ArgumentException("methods count is 0");

            // Methods and parameters are later paired by position, so their counts must match; for
            // example 2 methods with 3 parameters is rejected here.
            if (methods.Count != invocationParameters.Count)
                throw new ArgumentException("invocationParameters count not equals to methods count");

            // The new lists keep the collections' enumeration order, so methodsL[i] goes with
            // invocationParametersL[i], and later additions to or removals from the caller's
            // collections do not change the APDU's lists.
            var methodsL = new List<MethodDescriptor>(methods);
            var invocationParametersL = new List<Data>(invocationParameters);

            // One method gives ActionRequestNormalApdu built from element 0 of each list; two or
            // more give ActionRequestWithListApdu holding both full lists. A count of zero was
            // already rejected above.
            if (methods.Count != 1)
                return new ActionRequestWithListApdu(invokeIdPriority, methodsL, invocationParametersL);
            else
                return new ActionRequestNormalApdu(invokeIdPriority, methodsL[0], invocationParametersL[0]);
        }

        /// <summary>
        /// Factory method for apdus that needs list of method and invocation parameter pairs
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="methodsAndInvocationParameters"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="methodsAndInvocationParameters"/>.Count is 0.</exception>
        public static ActionRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<KeyValuePair<MethodDescriptor, Data>> methodsAndInvocationParameters)
        {
            if (methodsAndInvocationParameters == null)
                throw new ArgumentNullException("methodsAndInvocationParameters");

            if (methodsAndInvocationParameters.Count == 0)
                throw new ArgumentException("methodsAndInvocationParameters count is 0");

            // The pairs are split into two parallel lists in a single pass, so each key keeps the
            // index of its value and the two counts always match without a separate check.
            var methods = new List<MethodDescriptor>();
            var invocationParameters = new List<Data>();
            foreach (var kv in methodsAndInvocationParameters)
            {
                methods.Add(kv.Key);
                invocationParameters.Add(kv.Value);
            }

            // Same choice as the other overload: one pair becomes a Normal APDU from methods[0]
            // and invocationParameters[0]; three pairs become a WithList APDU with three entries
            // in each list.
            if (methodsAndInvocationParameters.Count != 1)
                return new ActionRequestWithListApdu(invokeIdPriority, methods, invocationParameters);
            else
                return new ActionRequestNormalApdu(invokeIdPriority, methods[0], invocationParameters[0]);
        }

        /// <summary>
        /// Only Normal and WithList APDUs are handled: the single method of a Normal APDU is
        /// wrapped in a new one-element list, a WithList APDU returns its Methods property, and
        /// every block-transfer subtype throws InvalidOperationException.
        /// </summary>
        public IEnumerable<MethodDescriptor> GetMethods()
        {
            ActionRequestNormalApdu it = this as ActionRequestNormalApdu;
            if (it != null)
                return new List<MethodDescriptor>() { it.Method };

            ActionRequestWithListApdu ii = this as ActionRequestWithListApdu;
            if (ii != null)
                return ii.Methods;

            throw new InvalidOperationException("Invalid APDU subtype");
        }

        /// <summary>
        /// Mirrors GetMethods, so for the same APDU the methods and the parameters returned line up
        /// by index.
        /// </summary>
        public IEnumerable<Data> GetInvocationParameters()
        {
            ActionRequestNormalApdu it = this as ActionRequestNormalApdu;
            if (it != null)
                return new List<Data>() { it.InvocationParameter };

            ActionRequestWithListApdu ii = this as ActionRequestWithListApdu;
            if (ii != null)
                return ii.InvocationParameters;

            throw new InvalidOperationException("Invalid APDU subtype");
        }

        /// <summary>
        /// Builds a fresh list of pairs on each call; a Normal APDU yields exactly one pair.
        /// </summary>
        public IEnumerable<KeyValuePair<MethodDescriptor, Data>> GetMethodsAndInvocationParameters()
        {
            var aiList = new List<KeyValuePair<MethodDescriptor, Data>>();

            ActionRequestNormalApdu it = this as ActionRequestNormalApdu;
            if (it != null)
            {
                aiList.Add(new KeyValuePair<MethodDescriptor, Data>(it.Method, it.InvocationParameter));
                return aiList;
            }

            ActionRequestWithListApdu ii = this as ActionRequestWithListApdu;
            if (ii != null)
            {
                // A WithList APDU whose two lists differ in length cannot be paired by index, so
                // it throws here; with 3 methods and 3 parameters the loop below yields 3 pairs in
                // list order.
                if (ii.Methods.Count != ii.InvocationParameters.Count)
                    throw new InvalidOperationException("Attributes count not equals to Values count");

                for (int i = 0; i < ii.Methods.Count; i++)
                {
                    aiList.Add(new KeyValuePair<MethodDescriptor, Data>(ii.Methods[i], ii.InvocationParameters[i]));
                }
                return aiList;
            }

            throw new InvalidOperationException("Invalid APDU subtype");
        }
    }
}
