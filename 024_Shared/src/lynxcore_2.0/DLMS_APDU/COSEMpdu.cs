/*
 * Models the xDLMS GET, SET and event-notification PDUs as classes that the AXDR2 Encoder converts
 * to bytes and back. COSEMpdu is the outer choice, and each nested choice class (Get_Request,
 * Get_Response, Set_Request, Set_Response) selects one concrete request or response class whose
 * public fields carry the PDU content. ASNAttribute marks supply each choice tag, fixed byte sizes
 * and which fields are optional. The descriptor, datablock and result classes further down are
 * reused inside several of these PDUs. range_descriptor builds the Data structure that goes into a
 * selective access descriptor.
 */
using System;
using System.Diagnostics;
using AXDR2;

namespace DLMS_APDU
{
    /// <summary>
    /// Outer CHOICE of every PDU handled here; the Tag_ constants match the Tag values on the
    /// ASNAttribute of Get_Request, Set_Request, Get_Response, Set_Response and
    /// Event_Notification_Request. The Type_ constants put the inner choice tag in the upper byte
    /// over the PDU tag in the low byte. For example, Type_Get_Request_With_List = 0x03C0 = (3
    /// &lt;&lt; 8) | 0xC0, meaning get-with-list inside GET.request, and
    /// Type_Set_Response_With_List = 0x5C5 = (5 &lt;&lt; 8) | 0xC5.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("COSEMpdu: Tag={_Tag} Value={_Value}")]
    public class COSEMpdu : Choice
    {
        //COSEM-PDU ::= CHOICE
        /// GET.request  192 [c0]
        public const int Tag_Get_Request = 0xc0;
        /// SET.request  193 [c1]
        public const int Tag_Set_Request = 0xc1;

        /// <summary>
        /// Each branch property asks the base Choice for the value of that branch type and casts
        /// it. These properties are read-only, so a branch is chosen through the Choice base, not
        /// here.
        /// </summary>
        public Get_Request Get_Request
        {
            get { return (Get_Request) GetValue(typeof (Get_Request)); }
        }

        /// APPLICATION ACTION.request  195 [c3]
        public const int Tag_Action_Request = 0xc3;
        /// GET.response  196 [c4]
        public const int Tag_Get_Response = 0xc4;

        public Get_Response Get_Response
        {
            get { return (Get_Response) GetValue(typeof (Get_Response)); }
        }

        /// SET.response  197 [c5]
        public const int Tag_Set_Response = 0xc5;

        public Set_Request Set_Request
        {
            get { return (Set_Request) GetValue(typeof (Set_Request)); }
        }

        /// APPLICATION ACTION.response 199 [c7]
        public const int Tag_Action_Response = 0xc7;

        public Set_Response Set_Response
        {
            get { return (Set_Response) GetValue(typeof (Set_Response)); }
        }

        /// APPLICATION event notification 194 [c2]
        public const int Tag_Notification_Request = 0xc2;

        public Event_Notification_Request Event_Notification_Request
        {
            get { return (Event_Notification_Request) GetValue(typeof (Event_Notification_Request)); }
        }

        //COSEM-APPLICATION-DATA-TYPE-MAP ::= CHOICE
        //get-normal	1,
        public const int Type_Get_Request_Normal = 0x1c0;

        //		get-with-list	3,

        public const int Type_Get_Request_With_List = 0x03C0;

        //set-normal	1,
        public const int Type_Set_Request_Normal = 0x1c1;

        //		set-with-list	4,

        public const int Type_Set_Request_With_List = 0x04C1;

        //		get-normal	1,
        public const int Type_Get_Response_Normal = 0x1c4;

        //		get-with-list	3,
        public const int Type_Get_Response_With_List = 0x3C4;

        //set-normal	1,
        public const int Type_Set_Response_Normal = 0x1c5;

        //		set-with-list	5,
        public const int Type_Set_Response_With_List = 0x5C5;

        /// <summary>
        /// Encodes into a growable MemoryStream and returns ToArray, so the result holds only the
        /// bytes written and not the stream's spare capacity. The second argument 0 is the same
        /// value AxdrDecode passes, so both directions start at the same level.
        /// </summary>
        public static byte[] AxdrEncode(COSEMpdu pdu)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            Encoder enc = new Encoder(ms);
            enc.encodeObject(pdu, 0);
            return ms.ToArray();
        }

        /// <summary>
        /// The stream wraps the whole array from offset 0, so buf must start exactly at the PDU tag
        /// byte. The target type COSEMpdu tells the Encoder which root class to build before the
        /// result is cast back.
        /// </summary>
        public static COSEMpdu AxdrDecode(byte[] buf)
        {
            Encoder enc = new Encoder(new System.IO.MemoryStream(buf));
            return (COSEMpdu) enc.decodeObject(0, typeof (COSEMpdu));
        }
    }


    /// <summary>
    /// Inner choice of GET.request; its tags 1, 2 and 3 match the ASNAttribute tags on
    /// Get_Request_Normal, Get_Request_Next and Get_Request_With_List.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Get_Request: Tag={_Tag} Value={_Value}")]
    [ASNAttribute(Tag = COSEMpdu.Tag_Get_Request)]
    public class Get_Request : Choice
    {
        public const int Tag_Normal = 1;

        public Get_Request_Normal Normal
        {
            get { return (Get_Request_Normal) GetValue(typeof (Get_Request_Normal)); }
        }

        public const int Tag_Next = 2;

        public Get_Request_Next Next
        {
            get { return (Get_Request_Next) GetValue(typeof (Get_Request_Next)); }
        }

        public const int Tag_With_List = 3;

        public Get_Request_With_List List
        {
            get { return (Get_Request_With_List) GetValue(typeof (Get_Request_With_List)); }
        }
    }

    /// <summary>
    /// Inner choice of GET.response; tags 1 to 3 select Get_Response_Normal,
    /// Get_Response_With_Datablock or Get_Response_With_List.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Get_Response: Tag={_Tag} Value={_Value}")]
    [ASNAttribute(Tag = COSEMpdu.Tag_Get_Response)]
    public class Get_Response : Choice
    {
        public const int Tag_Normal = 1;

        public Get_Response_Normal Normal
        {
            get { return (Get_Response_Normal) GetValue(typeof (Get_Response_Normal)); }
        }

        public const int Tag_With_Datablock = 2;

        public Get_Response_With_Datablock With_DataBlock
        {
            get { return (Get_Response_With_Datablock) GetValue(typeof (Get_Response_With_Datablock)); }
        }

        public const int Tag_With_List = 3;

        public Get_Response_With_List With_List
        {
            get { return (Get_Response_With_List) GetValue(typeof (Get_Response_With_List)); }
        }
    }

    /// SET.request  193 [c1]
    [Serializable]
    [DebuggerDisplay("Set_Request: Tag={_Tag} Value={_Value}")]
    [ASNAttribute(Tag = COSEMpdu.Tag_Set_Request)]
    public class Set_Request : Choice
    {
        public const int Tag_Normal = 1;

        public Set_Request_Normal Normal
        {
            get { return (Set_Request_Normal) GetValue(typeof (Set_Request_Normal)); }
        }

        public const int Tag_First_Datablock = 2;

        public Set_Request_With_First_Datablock First_Datablock
        {
            get { return (Set_Request_With_First_Datablock) GetValue(typeof (Set_Request_With_First_Datablock)); }
        }

        public const int Tag_Datablock = 3;

        public Set_Request_With_Datablock Datablock
        {
            get { return (Set_Request_With_Datablock) GetValue(typeof (Set_Request_With_Datablock)); }
        }

        public const int Tag_List = 4;

        public Set_Request_With_List List
        {
            get { return (Set_Request_With_List) GetValue(typeof (Set_Request_With_List)); }
        }

        public const int Tag_List_And_First_Datablock = 5;

        public Set_Request_With_List_And_First_Datablock List_First_Datablock
        {
            get
            {
                return
                    (Set_Request_With_List_And_First_Datablock) GetValue(typeof (Set_Request_With_List_And_First_Datablock));
            }
        }
    }

    /// <summary>
    /// Inner choice of SET.response. Tags 2, 3 and 4 have constants and matching classes further
    /// down (Set_Response_Datablock, Set_Response_Last_Datablock,
    /// Set_Response_Last_Datablock_With_List), but only the Normal and With_List branches have
    /// typed properties here.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Set_Response: Tag={_Tag} Value={_Value}")]
    [ASNAttribute(Tag = COSEMpdu.Tag_Set_Response)]
    public class Set_Response : Choice
    {
        public const int Tag_Normal = 1;

        public Set_Response_Normal Normal
        {
            get { return (Set_Response_Normal) GetValue(typeof (Set_Response_Normal)); }
        }

        public const int Tag_Datablock = 2;
        public const int Tag_Last_Datablock = 3;
        public const int Tag_Last_Datablock_With_List = 4;

        public const int Tag_With_List = 5;

        public Set_Response_With_List With_List
        {
            get { return (Set_Response_With_List) GetValue(typeof (Set_Response_With_List)); }
        }
    }

    #region Get Requests

    /// <summary>
    /// Reads one attribute. The descriptor is created up front so callers can set class_id,
    /// instance_id and attribute_id directly. access_selection stays null unless the read must be
    /// narrowed, for example by a range_descriptor.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Get_Request_Normal: invoke_id={invoke_id_and_priority} attr_descr={cosem_attribute_descriptor}")]
    [ASNAttribute(Tag = 1)]
    public class Get_Request_Normal
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority; //The value 192 indicates Normal priority.
        public Cosem_Attribute_Descriptor cosem_attribute_descriptor = new Cosem_Attribute_Descriptor();
        [ASNAttribute(Optional = true)] public Selective_Access_Descriptor access_selection;
    }

    [Serializable]
    [ASNAttribute(Tag = 2)]
    public class Get_Request_Next
    {
        /// <summary>
        /// Used in block transfer together with Get_Response_With_Datablock; block_number is an
        /// unsized UInt32, while DataBlock_G marks its block number with Size = 4.
        /// </summary>
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public UInt32 block_number;
    }

    [Serializable]
    [DebuggerDisplay("Get_Request_With_List: invoke_id={invoke_id_and_priority} attr_descr[]={List}")]
    [ASNAttribute(Tag = 3)]
    public class Get_Request_With_List
    {
        /// <summary>
        /// One request can read several attributes; each array element carries its own descriptor
        /// and its own optional selective access.
        /// </summary>
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public Cosem_Attribute_Descriptor_With_Selection[] cosem_attribute_descriptor_with_selection;
    }

    #endregion

    #region Get Responses

    [Serializable]
    [DebuggerDisplay("Get_Response_Normal: invoke_id={invoke_id_and_priority} result={result}")]
    [ASNAttribute(Tag = 1)]
    public class Get_Response_Normal
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        /// <summary>
        /// Pre-created, so a caller building a response can set Data or Data_Access_Result on it
        /// without allocating it first.
        /// </summary>
        public Get_Data_Result result = new Get_Data_Result();
    }

    [Serializable]
    [ASNAttribute(Tag = 2)]
    public class Get_Response_With_Datablock
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        /// <summary>
        /// Left null by default, unlike result in Get_Response_Normal, so a sender must assign a
        /// DataBlock_G before encoding.
        /// </summary>
        public DataBlock_G result;
    }

    [Serializable]
    [DebuggerDisplay("Get_Response_With_List: invoke_id={invoke_id_and_priority} result={result}")]
    [ASNAttribute(Tag = 3)]
    public class Get_Response_With_List
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        /// <summary>
        /// Holds one Get_Data_Result per entry, each of which is either data or an access error.
        /// </summary>
        public Get_Data_Result[] result;
    }

    #endregion

    #region Set Requests

    [Serializable]
    [DebuggerDisplay("Set_Request_Normal: invoke_id={invoke_id_and_priority} attr_descr={cosem_attribute_descriptor} Value={Value}"
        )]
    [ASNAttribute(Tag = 1)]
    public class Set_Request_Normal
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority; //The value 192 indicates Normal priority.
        public Cosem_Attribute_Descriptor cosem_attribute_descriptor = new Cosem_Attribute_Descriptor();
        [ASNAttribute(Optional = true)] public Selective_Access_Descriptor access_selection;

        /// <summary>
        /// The value to write, pre-created as an empty Data so the caller can fill it in place.
        /// </summary>
        public Data Value = new Data();
    }

    /// <summary>
    /// Starts a block-transferred SET: it carries the attribute descriptor like Set_Request_Normal,
    /// but the value travels as raw bytes in a DataBlock_SA. Following blocks use
    /// Set_Request_With_Datablock, which carries only the block.
    /// </summary>
    [Serializable]
    [ASNAttribute(Tag = 2)]
    public class Set_Request_With_First_Datablock
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public Cosem_Attribute_Descriptor cosem_attribute_descriptor = new Cosem_Attribute_Descriptor();
        [ASNAttribute(Optional = true)] public Selective_Access_Descriptor access_selection;
        public DataBlock_SA datablock;
    }

    [Serializable]
    [ASNAttribute(Tag = 3)]
    public class Set_Request_With_Datablock
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public DataBlock_SA datablock;
    }

    [Serializable]
    [DebuggerDisplay(
        "Set_Request_With_List: invoke_id={invoke_id_and_priority} attr_descr[]={cosem_attribute_descriptor_with_selection} Value={Value_List}")]
    [ASNAttribute(Tag = 4)]
    public class Set_Request_With_List
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public Cosem_Attribute_Descriptor_With_Selection[] cosem_attribute_descriptor_with_selection;

        /// <summary>
        /// Values to write. Nothing here checks that this array and the descriptor array have the
        /// same length, so callers must keep them aligned by index.
        /// </summary>
        public Data[] Value_List;
    }

    [Serializable]
    [ASNAttribute(Tag = 5)]
    public class Set_Request_With_List_And_First_Datablock
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public Cosem_Attribute_Descriptor_With_Selection[] cosem_attribute_descriptor_with_selection;
        /// <summary>
        /// The list-based counterpart of Set_Request_With_First_Datablock: several descriptors
        /// followed by the first raw data block.
        /// </summary>
        public DataBlock_SA datablock;
    }

    #endregion

    #region Set Responses

    [Serializable]
    [DebuggerDisplay("Set_Response_Normal: invoke_id={invoke_id_and_priority} result={result}")]
    [ASNAttribute(Tag = 1)]
    public class Set_Response_Normal
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        /// <summary>
        /// Single access result for the one attribute written by Set_Request_Normal.
        /// </summary>
        public Data_Access_Result result;
    }

    [Serializable]
    [ASNAttribute(Tag = 2)]
    public class Set_Response_Datablock
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public UInt32 block_number;
    }

    [Serializable]
    [ASNAttribute(Tag = 3)]
    public class Set_Response_Last_Datablock
    {
        /// <summary>
        /// Answers the final block of a block-transferred SET, carrying both the overall result and
        /// the block number.
        /// </summary>
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        public Data_Access_Result result;
        public UInt32 block_number;
    }

    [Serializable]
    [ASNAttribute(Tag = 4)]
    public class Set_Response_Last_Datablock_With_List
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;

        /// <summary>
        /// List form of the last-block answer, with one result per attribute in the request.
        /// </summary>
        public Data_Access_Result[] result;
        public UInt32 block_number;
    }

    [Serializable]
    [DebuggerDisplay("Set_Response_With_List: invoke_id={invoke_id_and_priority} result={result}")]
    [ASNAttribute(Tag = 5)]
    public class Set_Response_With_List
    {
        [ASNAttribute(Size = 1)] public byte invoke_id_and_priority;
        /// <summary>
        /// One access result per attribute in the matching Set_Request_With_List.
        /// </summary>
        public Data_Access_Result[] result;
    }

    #endregion

    #region Event_Notification_Request

    /// APPLICATION event notification 194 [c2]
    [Serializable]
    [ASNAttribute(Tag = COSEMpdu.Tag_Notification_Request)]
    public class Event_Notification_Request
    {
        public Cosem_Attribute_Descriptor Attribute_Descriptor;
        public Data Attribute_Value;

        /// <summary>
        /// Builds a new Date_Time from the time bytes on every call instead of caching one, so it
        /// reflects the current content of time.
        /// </summary>
        public Date_Time Date_Time()
        {
            return new Date_Time(this.time);
        }

        /// <summary>
        /// Optional 12-byte timestamp, pre-allocated at full size so Date_Time() has an array to
        /// read unless the field is replaced.
        /// </summary>
        [ASNAttribute(Optional = true, Size = 12)] public byte[] time = new byte[12];
    }

    #endregion

    #region  Common structures to COSEM-PDU

    /// <summary>
    /// Addresses one attribute: a 2-byte class id, a 6-byte instance id and a 1-byte attribute id.
    /// The constructor stores the instance_id array as given, without checking its length against
    /// Size = 6.
    /// </summary>
    [Serializable]
    public class Cosem_Attribute_Descriptor
    {
        [ASNAttribute(Size = 2)] public ushort class_id;
        [ASNAttribute(Size = 6)] public byte[] instance_id;
        [ASNAttribute(Size = 1)] public sbyte attribute_id;

        public Cosem_Attribute_Descriptor()
        {
        }

        public Cosem_Attribute_Descriptor(ushort class_id, byte[] instance_id, sbyte attribute_id)
        {
            this.class_id = class_id;
            this.instance_id = instance_id;
            this.attribute_id = attribute_id;
        }
    }

    //COSEMMethodDescriptor
    [Serializable]
    public class Cosem_Method_Descriptor
    {
        [ASNAttribute(Size = 2)] public ushort class_id;
        [ASNAttribute(Size = 6)] public byte[] instance_id; //ln
        /// <summary>
        /// Same layout as Cosem_Attribute_Descriptor, except that the last byte selects a method
        /// instead of an attribute.
        /// </summary>
        [ASNAttribute(Size = 1)] public sbyte method_id;
    }

    [Serializable]
    public class Selective_Access_Descriptor
    {
        /// <summary>
        /// Chooses how access_parameters is read; range_descriptor sets this to 1 and puts its own
        /// Data structure into access_parameters.
        /// </summary>
        [ASNAttribute(Size = 1)] public byte access_selector;
        public Data access_parameters = new Data();
    }

    [Serializable]
    public class Cosem_Attribute_Descriptor_With_Selection
    {
        public Cosem_Attribute_Descriptor cosem_attribute_descriptor;
        [ASNAttribute(Optional = true)] public Selective_Access_Descriptor access_selection;

        /// <summary>
        /// The parameterless constructor creates an empty descriptor so that
        /// cosem_attribute_descriptor is not null after default construction.
        /// </summary>
        public Cosem_Attribute_Descriptor_With_Selection()
        {
            this.cosem_attribute_descriptor = new Cosem_Attribute_Descriptor();
        }

        /// <summary>
        /// Chains to the two-argument form with a null selection, leaving the optional
        /// access_selection unset.
        /// </summary>
        public Cosem_Attribute_Descriptor_With_Selection(
            Cosem_Attribute_Descriptor attribute_descriptor)
            : this(attribute_descriptor, null)
        {
        }

        public Cosem_Attribute_Descriptor_With_Selection(
            Cosem_Attribute_Descriptor attribute_descriptor,
            Selective_Access_Descriptor access_selection)
        {
            this.cosem_attribute_descriptor = attribute_descriptor;
            this.access_selection = access_selection;
        }

        /// <summary>
        /// Chains to the four-argument form with a null selection.
        /// </summary>
        public Cosem_Attribute_Descriptor_With_Selection(
            UInt16 class_id,
            byte[] instance_id,
            SByte attribute_id)
            : this(class_id, instance_id, attribute_id, null)
        {
        }

        public Cosem_Attribute_Descriptor_With_Selection(
            UInt16 class_id,
            byte[] instance_id,
            SByte attribute_id,
            Selective_Access_Descriptor access_selection)
        {
            // Builds a new Cosem_Attribute_Descriptor instead of taking one from the caller;
            // instance_id is stored by reference.
            this.cosem_attribute_descriptor = new Cosem_Attribute_Descriptor();
            this.cosem_attribute_descriptor.class_id = class_id;
            this.cosem_attribute_descriptor.instance_id = instance_id;
            this.cosem_attribute_descriptor.attribute_id = attribute_id;

            this.access_selection = access_selection;
        }
    }

    #endregion

    /// <summary>
    /// Pairs a descriptor with an int device_id. It has no ASNAttribute marks and is not referenced
    /// by any PDU class here.
    /// </summary>
    [Serializable]
    public class Device_Attribute_Descriptor_With_Selection
    {
        public int device_id;
        public Cosem_Attribute_Descriptor_With_Selection descriptor;


        public Device_Attribute_Descriptor_With_Selection()
        {
            descriptor = new Cosem_Attribute_Descriptor_With_Selection();
        }

        public Device_Attribute_Descriptor_With_Selection(int dev_id, Cosem_Attribute_Descriptor_With_Selection descr)
        {
            device_id = dev_id;
            descriptor = descr;
        }

        public Device_Attribute_Descriptor_With_Selection(
            int dev_id,
            UInt16 class_id,
            byte[] instance_id,
            SByte attribute_id,
            Selective_Access_Descriptor access_selection)
        {
            device_id = dev_id;
            descriptor = new Cosem_Attribute_Descriptor_With_Selection(class_id, instance_id, attribute_id, access_selection);
        }

        public Device_Attribute_Descriptor_With_Selection(
            int dev_id,
            UInt16 class_id,
            byte[] instance_id,
            SByte attribute_id)
            : this(dev_id, class_id, instance_id, attribute_id, null)
        {
        }
    }

    /// <summary>
    /// One block of a GET block transfer: last_block marks the final block, block_number is 4
    /// bytes, and result holds either the raw bytes of that block or an access error.
    /// </summary>
    [Serializable]
    public class DataBlock_G
    {
        public bool last_block;

        [ASNAttribute(Size = 4)] public UInt32 block_number;

        public DataBlock_G_Result result = new DataBlock_G_Result();
    }

    [Serializable]
    public class DataBlock_SA
    {
        public bool last_block;
        [ASNAttribute(Size = 4)] public UInt32 block_number;

        /// <summary>
        /// Raw bytes of one block of a block-transferred SET value; last_block and block_number
        /// sequence them.
        /// </summary>
        public byte[] raw_data;
    }

    // *****************    Result helper classes

    #region Datablock Result choices

    [Serializable]
    [DebuggerDisplay("Get_Data_Result: Tag={_Tag} Value={_Value}")]
    public class Get_Data_Result : Choice
    {
        //		data-access-result  1 [UNIVERSAL 1] IMPLICIT Data_Access_Result }
        public const int Tag_Data = 0;
        /// <summary>
        /// Tag 0 selects Data and tag 1 selects Data_Access_Result; these are the tags on the two
        /// properties below.
        /// </summary>
        public const int Tag_Data_Access_Result = 1;

        [ASNAttribute(Tag = Tag_Data)]
        public Data Data
        {
            get
            {
                // Reading Data changes the choice: if the tag is not Tag_Data, it switches to
                // Tag_Data and replaces _Value with a new empty Data, discarding any
                // Data_Access_Result held. Check _Tag before reading this on a decoded result.
                if (_Tag != Tag_Data)
                {
                    _Tag = Tag_Data;
                    _Value = new Data();
                }

                return (Data) _Value;
            }
            set
            {
                _Tag = Tag_Data;
                _Value = value;
            }
        }

        [ASNAttribute(Tag = Tag_Data_Access_Result)]
        public Data_Access_Result Data_Access_Result
        {
            // The getter does not check _Tag; it casts whatever _Value holds, so read it only when
            // _Tag is Tag_Data_Access_Result.
            get { return (Data_Access_Result) _Value; }
            set
            {
                _Tag = Tag_Data_Access_Result;
                _Value = value;
            }
        }
    }

    /// <summary>
    /// Block result choice: tag 0 holds raw bytes and tag 1 holds an access error. Each setter also
    /// sets the tag, while neither getter checks the tag before casting _Value.
    /// </summary>
    [Serializable]
    public class DataBlock_G_Result : Choice
    {
        public const int Tag_raw_data = 0;
        public const int Tag_Data_Access_Result = 1;

        [ASNAttribute(Tag = Tag_raw_data)]
        public byte[] raw_data
        {
            get { return (byte[]) _Value; }

            set
            {
                _Tag = Tag_raw_data;
                _Value = value;
            }
        }

        [ASNAttribute(Tag = Tag_Data_Access_Result)]
        public Data_Access_Result Data_Access_Result
        {
            get { return (Data_Access_Result) _Value; }
            set
            {
                _Tag = Tag_Data_Access_Result;
                _Value = value;
            }
        }
    }

    #endregion

    /// <summary>
    /// Capture_period based on the  timestamp range expression
    /// </summary>
    [Serializable]
    public class range_descriptor
    {
        /// <summary>
        /// Object whose values bound the range, which from_value and to_value are compared against.
        /// </summary>
        public capture_object_definition restricting_object; // clock
        /// <summary>
        /// Columns to return; an empty array yields an empty array in the built structure.
        /// </summary>
        public capture_object_definition[] selected_values; // {clock, LP , status)
        public Data from_value = new Data(); // timestamp
        public Data to_value = new Data(); // timestamp

        /// <summary>
        /// Builds a new four-element structure on each read, in this order: restricting_object,
        /// from_value, to_value, then an array with one Data per selected value. selected_values
        /// must not be null, because its Length is read.
        /// </summary>
        public Data data
        {
            get
            {
                Data d = new Data();

                d.Struct_Data_Length = 4;
                d.Struct_Data[0] = new Data(restricting_object);
                d.Struct_Data[1] = from_value;
                d.Struct_Data[2] = to_value;
                // Sizes the array to the selected values; with three selected values,
                // Struct_Data[3] gets an Array_Data of length 3, filled at indexes 0 to 2 by the
                // loop.
                d.Struct_Data[3].Array_Data_Length = selected_values.Length;
                for (int i = 0; i < selected_values.Length; ++i)
                {
                    d.Struct_Data[3].Array_Data[i] = new Data(selected_values[i]);
                }
                return d;
            }
        }

        /// <summary>
        /// Wraps the structure from data with access_selector 1, so each read of this property
        /// rebuilds both the descriptor and its parameters.
        /// </summary>
        public Selective_Access_Descriptor access_selection
        {
            get
            {
                Selective_Access_Descriptor sa = new Selective_Access_Descriptor();
                sa.access_selector = 1; // range descriptor
                sa.access_parameters = this.data;
                return sa;
            }
        }
    }

    [Serializable]
    public class capture_object_definition
    {
        /// <summary>
        /// Identifies a captured object by class, logical name, attribute index and data index.
        /// range_descriptor turns each instance into a Data through the
        /// Data(capture_object_definition) constructor.
        /// </summary>
        public UInt16 class_id;
        public byte[] logical_name; // 6 bytes
        public sbyte attribute_index;
        public UInt16 data_index;

        public capture_object_definition()
        {
        }

        /// <summary>
        /// Stores logicalName by reference without checking that it has 6 bytes.
        /// </summary>
        public capture_object_definition(UInt16 classId, byte[] logicalName, sbyte attId, UInt16 dataIndex)
        {
            class_id = classId;
            logical_name = logicalName;
            attribute_index = attId;
            data_index = dataIndex;
        }
    }
}
