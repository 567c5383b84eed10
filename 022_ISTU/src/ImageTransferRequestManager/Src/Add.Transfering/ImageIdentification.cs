/*
 * Parses the 16-byte identification block of a firmware image into typed fields, classifies the
 * image by device type, and checks whether the image fits a given device. The constructor
 * validates the array and reads each field at a fixed offset. It then derives ImageType last,
 * because GetImageType depends on DevType already being set. The two IsCompatible overloads
 * compare the parsed fields with either a passport helper or a PLM helper and return a boolean
 * without changing any state.
 */
using System;
using Add.Common.Utilities;


namespace Add.Transfering
{
    public class ImageIdentification
    {
        /// <summary>
        /// GetImageType matches this as an exact value, separately from the host type range, and it
        /// also yields ImageType.Host.
        /// </summary>
        public const ushort HOST_FIRMWARE_CFG_TYPE = 65534;
        
        /// <summary>
        /// The code uses the maximum as an exclusive bound, so the host range runs from 120 through
        /// 6999.
        /// </summary>
        private const ushort HOST_FIRMWARE_MIN_TYPE = 120;
        private const ushort HOST_FIRMWARE_MAX_TYPE = 7000;
        public const ushort PLM_FIRMWARE_MIN_TYPE = 7001;
        public const ushort PLM_FIRMWARE_MAX_TYPE = 7004;
        private const ushort USB_FIRMWARE_TYPE = 7009;
        public const ushort GPRS_MODEM_TYPE = 8004;

        /// <summary>
        /// Length of sensor image identification (IDENTIFICATION) to
        /// be compared with existing signature in memory.
        /// </summary>
        public const int IDENTIFICATION_LENGTH = 16;

        /// <summary>
        /// Offset of sensor image identification (IDENTIFICATION) in the
        /// sensor code body. Usually it is constant data at address 006H
        /// in the code body.
        /// </summary>
        public const int IDENTIFICATION_OFFSET = 006;

        /// <summary>
        /// These are byte offsets within the identification block. DevType takes bytes 1–2 and
        /// HardConfig takes bytes 4–7, and BitConverter reads both in the platform's byte order.
        /// </summary>
        private const int VERSION_OFFSET = 0;
        private const int DEV_TYPE_OFFSET = 1;
        private const int DEV_SUBTYPE_OFFSET = 3;
        private const int HARD_CONFIG_OFFSET = 4;
        private const int SOFT_MOD_OFFSET = 8;
        private const int MIN_SOFT_VER_OFFSET = 10;
        private const int MAX_SOFT_VER_OFFSET = 11;

        public byte Version { get; private set; }
        public ushort DevType { get; private set; }
        public byte DevSubType { get; private set; }
        public uint HardConfig { get; private set; }
        public byte SoftMod { get; private set; }
        public byte MinSoftVer { get; private set; }
        public byte MaxSoftVer { get; private set; }
        public ImageType ImageType { get; private set; }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for any length other than
        /// 16, so every offset read below stays in range.
        /// </summary>
        public ImageIdentification(byte[] imageIdentification)
        {
            if (imageIdentification == null)
            {
                throw new ArgumentNullException(nameof(imageIdentification));
            }
            if (imageIdentification.Length != IDENTIFICATION_LENGTH)
            {
                throw new ArgumentException(
                    "ImageIdentification is invalid"
                );
            }

            Version = imageIdentification[VERSION_OFFSET];
            DevType = BitConverter.ToUInt16(
                imageIdentification, DEV_TYPE_OFFSET);
            DevSubType = imageIdentification[DEV_SUBTYPE_OFFSET];
            HardConfig = BitConverter.ToUInt32(
                imageIdentification, HARD_CONFIG_OFFSET);
            SoftMod = imageIdentification[SOFT_MOD_OFFSET];
            MinSoftVer = imageIdentification[MIN_SOFT_VER_OFFSET];
            MaxSoftVer = imageIdentification[MAX_SOFT_VER_OFFSET];

            ImageType = GetImageType();
        }

        /// <summary>
        /// The checks run in order and the first match wins. For example, DevType 7002 misses both
        /// host tests, falls within 7001–7004 and returns PLM, while 8000 matches nothing and
        /// returns Unsupported.
        /// </summary>
        private ImageType GetImageType()
        {
            if (DevType == HOST_FIRMWARE_CFG_TYPE)
            {
                return ImageType.Host;
            }
            if (DevType >= HOST_FIRMWARE_MIN_TYPE &&
                DevType < HOST_FIRMWARE_MAX_TYPE)
            {
                return ImageType.Host;
            }
            if (DevType >= PLM_FIRMWARE_MIN_TYPE &&
                DevType <= PLM_FIRMWARE_MAX_TYPE)
            {
                return ImageType.PLM;
            }
            if (DevType == USB_FIRMWARE_TYPE)
            {
                return ImageType.USB;
            }
            if (DevType == GPRS_MODEM_TYPE)
            {
                return ImageType.GprsModem;
            }

            return ImageType.Unsupported;
        }

        public override string ToString()
        {
            return string.Format(
                "Version={0} DevType={1} DevSubType={2} HardConfig={3} " +
                    "SoftMod={4} MinSoftVer={5} MaxSoftVer={6} ImageType={7}",
                Version, DevType, DevSubType, HardConfig, SoftMod,
                MinSoftVer, MaxSoftVer, ImageType
            );
        }

        /// <summary>
        /// Requires equal type and hardware revision, and a matching subtype unless the image
        /// subtype is 0, which accepts any subtype. The device software version must also lie
        /// within MinSoftVer..MaxSoftVer inclusive: with Min 3 and Max 5, version 5 passes and 6
        /// fails.
        /// </summary>
        public bool IsCompatible(DevicePassportHelper passport)
        {
            if (passport == null)
            {
                throw new ArgumentNullException(nameof(passport));
            }

            return
                passport.Type == DevType &&
                (passport.Subtype == DevSubType || DevSubType == 0) &&
                passport.HardwareRevision == HardConfig &&
                passport.SoftVersion >= MinSoftVer &&
                passport.SoftVersion <= MaxSoftVer;
        }

        public bool IsCompatible(DevicePLMHelper plm)
        {
            if (plm == null)
            {
                throw new ArgumentNullException(nameof(plm));
            }

            // Any nonzero status rejects the device before its fields are compared.
            if (plm.status != 0)
            {
                return false;
            }
            ushort plmType = plm.PLMType;
            byte plmHardware = plm.HardwareRevision;
            // When type and hardware both read as zero, the values 7001 and 5 are used for the
            // comparison instead.
            if (plmType == 0 && plmHardware == 0)
            {
                plmType = 7001;
                plmHardware = 5;
            }

            // Unlike the passport overload, this one requires the minor software version to equal
            // SoftMod and the build number to lie within MinSoftVer..MaxSoftVer inclusive.
            return
                plmType == DevType &&
                plm.SoftVerMinor == SoftMod &&
                plmHardware == HardConfig &&
                plm.SoftVerBuild >= MinSoftVer &&
                plm.SoftVerBuild <= MaxSoftVer;
        }
    }

}
