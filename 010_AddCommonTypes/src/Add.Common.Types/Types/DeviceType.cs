/*
 * Identifies a device model by type, subtype and software version, with value equality over all
 * three fields and a shared Unknown instance built from zeros.
 */
namespace DorlaNex.Common.Types
{
	public class DeviceType
	{
		public static DeviceType Unknown { get; private set; }

		static DeviceType()
		{
			Unknown = new DeviceType(0, 0, 0);
		}

		public DeviceType(ushort type, byte subtype, byte softVersion)
		{
			Type = type;
			Subtype = subtype;
			SoftVersion = softVersion;
		}

		public ushort Type { get; private set; }
		public byte Subtype { get; private set; }
		public byte SoftVersion { get; private set; }

		public override string ToString()
		{
			return $"{Type}:{Subtype}:{SoftVersion}";
		}

		/// <summary>
		/// Equals is overridden but == is not, so == between two DeviceType values still compares
		/// references.
		/// </summary>
		public override bool Equals(object obj)
		{
            DeviceType param = obj as DeviceType;

            if (param == null)
            {
                return false;
            }

		    return (Type == param.Type &&
		            Subtype == param.Subtype &&
		            SoftVersion == param.SoftVersion);
		}

		public override int GetHashCode()
		{
			// Packs the fields into one int: type 1, subtype 2, version 3 gives 65536 + 512 + 3 =
			// 66051, so equal instances always hash alike.
			return (Type << 16) + (Subtype << 8) + SoftVersion;
		}
	}
}
