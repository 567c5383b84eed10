/*
 * Finds a present serial-port device through SetupAPI calls and returns the port number from its
 * friendly name. The port-class device set is opened, its devices are enumerated in index order,
 * each friendly name is read as UTF-16 text and checked for the prefix and a "(COMn)" part. The
 * device set is destroyed in every path once it has been opened, and a missing library or entry
 * point becomes an InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Add.Utilities
{
	/// <summary>
	/// The Windows device list (SetupAPI): finds a COM port by the friendly name of its device.
	/// </summary>
	public static class SetupDiWraper
	{
		/// <summary>
		/// Not readonly because SetupDiGetClassDevs takes the GUID by ref.
		/// </summary>
		private static Guid _portsClass = new Guid("4d36e978-e325-11ce-bfc1-08002be10318"); // GUID_DEVCLASS_PORTS
		private const uint DIGCF_PRESENT = 2;
		private const uint SPDRP_FRIENDLYNAME = 0x0C;

		[StructLayout(LayoutKind.Sequential)]
		private struct SP_DEVINFO_DATA
		{
			public uint cbSize;
			public Guid ClassGuid;
			public uint DevInst;
			public IntPtr Reserved;
		}

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

		[DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData,
			uint property, out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

		[DllImport("setupapi.dll", SetLastError = true)]
		private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

		/// <summary>
		/// The number n of the first present port whose friendly name ("USB Serial Port (COMn)") starts with the prefix.
		/// </summary>
		/// <exception cref="InvalidOperationException">No such port, or the system has no device list.</exception>
		public static int ComPortNumberFromFriendlyNamePrefix(string prefix)
		{
			IntPtr set;
			try
			{
				set = SetupDiGetClassDevs(ref _portsClass, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
			}
			catch (DllNotFoundException e)
			{
				throw new InvalidOperationException("The system has no device list", e);
			}
			catch (EntryPointNotFoundException e)
			{
				throw new InvalidOperationException("The system has no device list", e);
			}
			// Both a zero handle and -1 are treated as a failed open.
			if (set == IntPtr.Zero || set == new IntPtr(-1))
				throw new InvalidOperationException("The device list cannot be read");
			try
			{
				// cbSize has to be set before enumeration; the same struct is reused for every
				// device.
				var data = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };
				var buffer = new byte[1024];
				// The loop ends when SetupDiEnumDeviceInfo returns false.
				for (uint i = 0; SetupDiEnumDeviceInfo(set, i, ref data); i++)
				{
					uint type, size;
					// Devices with no friendly name, or one that does not fit the 1024-byte
					// buffer, are skipped.
					if (!SetupDiGetDeviceRegistryProperty(set, ref data, SPDRP_FRIENDLYNAME, out type, buffer, (uint)buffer.Length, out size))
						continue;
					// size counts bytes including the terminating null, which TrimEnd removes;
					// "USB Serial Port (COM5)" gives the capture "5" and the result 5.
					string name = Encoding.Unicode.GetString(buffer, 0, (int)size).TrimEnd('\0');
					Match m = Regex.Match(name, @"\(COM(\d+)\)");
					// A name that has the prefix but no "(COMn)" part is skipped.
					if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && m.Success)
						return int.Parse(m.Groups[1].Value);
				}
			}
			finally
			{
				// Also runs on the early return.
				SetupDiDestroyDeviceInfoList(set);
			}
			throw new InvalidOperationException(string.Format("No port <{0}> found", prefix));
		}
	}
}
