using System;
using Add.MELTARIX;

namespace Add.DevTypeRef
{
    /// <summary>
    /// This structure will be returned by the GetCoMoInfo delegate.
    /// </summary>
    [Serializable]
    public struct CoMoInfo
    {
        ushort _devType;
        uint _serialNo;
        byte _softMajor;
        byte _softMinor;
        byte _softExtent;
        byte _softBuild;
        byte _hardVer;


        #region PROPS

        /// <summary>
        /// DevType of the COMO.
        /// </summary>
        public ushort DevType
        {
            get { return _devType; }
            set { _devType = value; }
        }

        /// <summary>
        /// Serial number of the COMO.
        /// <para>In many applications this value will be converted to a string, thus allowing the serial numbers beeing both numerical and alfanumerical.</para>
        /// </summary>
        public uint SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        /// <summary>
        /// Major firmware version of the COMO.
        /// </summary>
        public byte SoftMajor
        {
            get { return _softMajor; }
            set { _softMajor = value; }
        }

        /// <summary>
        /// Minor firmware version of the COMO.
        /// </summary>
        public byte SoftMinor
        {
            get { return _softMinor; }
            set { _softMinor = value; }
        }

        /// <summary>
        /// Extent version of the firmware of the COMO.
        /// </summary>
        public byte SoftExtent
        {
            get { return _softExtent; }
            set { _softExtent = value; }
        }

        /// <summary>
        /// Build version of the firmware of the COMO.
        /// </summary>
        public byte SoftBuild
        {
            get { return _softBuild; }
            set { _softBuild = value; }
        }

        /// <summary>
        /// Hardware version of the COMO.
        /// </summary>
        public byte HardVer
        {
            get { return _hardVer; }
            set { _hardVer = value; }
        }

        #endregion PROPS


        #region CTOR

        /// <summary>
        /// Constructor of CoMoInfo.
        /// </summary>
        /// <param name="devType">The COMO DevType.</param>
        /// <param name="serialNo">The COMO serial number.</param>
        /// <param name="softMajor">The major software version.</param>
        /// <param name="softMinor">The minor software version.</param>
        /// <param name="softExtent">The extent software version.</param>
        /// <param name="softBuild">The build software version.</param>
        /// <param name="hardVer">The hard version.</param>
        public CoMoInfo(ushort devType, uint serialNo, byte softMajor, byte softMinor, byte softExtent, byte softBuild, byte hardVer)
        {
            _devType = devType;
            _serialNo = serialNo;
            _softMajor = softMajor;
            _softMinor = softMinor;
            _softExtent = softExtent;
            _softBuild = softBuild;
            _hardVer = hardVer;
        }

        /// <summary>
        /// Convert a data object to a CoMoInfo structure.
        /// </summary>
        /// <param name="data">The Data object to convert.</param>
        public CoMoInfo(SelraNix.Data data)
        {
            // Array and Structure carry the same seven elements in this order: DevType, SerialNo,
            // major, minor, extent, build, hardware version. At least seven elements are required.
            _devType = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[0].LongUnsigned : data.Structure[0].LongUnsigned;
            _serialNo = (uint)(data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[1].DoubleLongUnsigned : data.Structure[1].DoubleLongUnsigned);
            _softMajor = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[2].Unsigned : data.Structure[2].Unsigned;
            _softMinor = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[3].Unsigned : data.Structure[3].Unsigned;
            _softExtent = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[4].Unsigned : data.Structure[4].Unsigned;
            _softBuild = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[5].Unsigned : data.Structure[5].Unsigned;
            _hardVer = data.CosemTag == SelraNix.Data.Tag.Array ? data.Array[6].Unsigned : data.Structure[6].Unsigned;
        }

        /// <summary>
        /// Convert a data object to a CoMoInfo structure.
        /// </summary>
        /// <param name="data">The Data object to convert.</param>
        public CoMoInfo(Add.MELTARIX.Data data)
        {
            // Same element order as the constructor above, read without looking at the tag.
            _devType = data.ArrayOrStruct[0].LongUnsigned;
            _serialNo = data.ArrayOrStruct[1].DoubleLongUnsigned;
            _softMajor = data.ArrayOrStruct[2].Unsigned;
            _softMinor = data.ArrayOrStruct[3].Unsigned;
            _softExtent = data.ArrayOrStruct[4].Unsigned;
            _softBuild = data.ArrayOrStruct[5].Unsigned;
            _hardVer = data.ArrayOrStruct[6].Unsigned;
        }
        #endregion CTOR

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // All summed fields are unsigned, so the sum is zero only when every one of them is
            // zero. SerialNo takes no part in this test. Such an info prints as "-".
            if (_devType + _hardVer + _softMajor + _softMinor + _softExtent + _softBuild == 0)
            {
                return "-";
            }
            // Fallback text when DevType or HardVer is not listed below. For example, DevType 7
            // with HardVer 3 gives "7-3".
            string strHW = string.Format("{0}-{1}", _devType, _hardVer);

            // Reached only when some firmware part is non-zero. It is set before the switch, so a
            // matching DevType case can still replace it.
            if (this._devType == 0 && this._serialNo == 0 && this._hardVer == 0)
            {
                strHW = "SOM2a-01";
            }
            switch (_devType)
            {
                case (ushort)HardwareType.ASAS:
                    // HardVer is widened for the comparison. A version not listed keeps the text
                    // chosen above.
                    switch ((ushort)_hardVer)
                    {
                        case (ushort)HardwareVer.Som1a01: //1
                            strHW = "SOM1a-01";
                            break;
                        case (ushort)HardwareVer.Som1a: //2
                            strHW = "SOM1a";
                            break;
                        case (ushort)HardwareVer.Som1b: //3
                            strHW = "SOM1b";
                            break;
                        case (ushort)HardwareVer.Som2a: //4
                            strHW = "SOM2a";
                            break;
                        case (ushort)HardwareVer.Som2a01: //5
                            strHW = "SOM2a-01";
                            break;
                        case (ushort)HardwareVer.Som3a: //6
                            strHW = "SOM3a";
                            break;
                        case (ushort)HardwareVer.Som3a02: //8
                            strHW = "SOM3a-02";
                            break;
                        case (ushort)HardwareVer.Som3a04: //9
                            strHW = "SOM3a-04";
                            break;
                        case (ushort)HardwareVer.Som3a06: //10
                            strHW = "SOM3a-06";
                            break;
                        case (ushort)HardwareVer.Som2c: //11
                            strHW = "SOM2c";
                            break;
                        case (ushort)HardwareVer.Som2d: //12
                            strHW = "SOM2d";
                            break;
                        case (ushort)HardwareVer.Som2d01: //13
                            strHW = "SOM2d-01";
                            break;
                        case (ushort)HardwareVer.Som2e: //15
                            strHW = "SOM2e";
                            break;
                        case (ushort)HardwareVer.Som2d04: //18
                            strHW = "SOM2d-04";
                            break;
                        case (ushort)HardwareVer.Som2e04: //19
                            strHW = "SOM2e-04";
                            break;
                        // unknown HardwareVer
                        default:
                            break;
                    }
                    break;
                case (ushort)HardwareType.I650:
                    switch ((ushort)_hardVer)
                    {
                        case (ushort)HardwareVer.Som2m: //1
                            strHW = "SOM2m";
                            break;
                        case (ushort)HardwareVer.Som3m: //11
                            strHW = "SOM3m";
                            break;
                        // unknown HardwareVer
                        default:
                            break;
                    }
                    break;
                default:
                    //unknown DevType
                    break;
            }
            return string.Format("{0}:{1}.{2}.{3}.{4}", strHW, _softMajor, _softMinor, _softExtent, _softBuild);
        }
    }
}
