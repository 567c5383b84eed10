/*
 * Reads and checks the identification header that sits near the start of every image file, and
 * works out which device and image types an image set targets. IdentificationClass copies a
 * 16-byte identification block from byte 6 of the image. ImageClass then requires all images in a
 * set to share one supported type, pulls version components out of the device's reported data, and
 * pairs them with an image whose identification matches. EstimatedTime averages the elapsed
 * milliseconds over counted ticks for progress estimates.
 */
using System;
using System.IO;
using System.Linq;
using Add.Interfaces.Windows;
using Add.Transfering;
using Add.DevTypeRef;
using Add.Interfaces;
using System.Diagnostics;
using System.Text;

namespace Add.ImageTransferCli.Logic
{
	/// <summary>
	/// Averages elapsed time per step. The first call to StartWatchOrIncrementTact starts the
	/// stopwatch, and each later call counts one tick.
	/// </summary>
	public class EstimatedTime
	{
		private readonly Stopwatch stopwatch = new Stopwatch();
		private int _tactCount;

		public EstimatedTime()
		{
			Reset();
		}

		/// <summary>
		/// Stops and zeroes the stopwatch and the tick count, so the next StartWatchOrIncrementTact
		/// starts timing again rather than counting.
		/// </summary>
		public void Reset()
		{
			stopwatch.Stop();
			stopwatch.Reset();
			_tactCount = 0;
		}

		public void StartWatchOrIncrementTact()
		{
			if (!stopwatch.IsRunning)
				stopwatch.Start();
			else
				_tactCount++;
		}

		/// <summary>
		/// Returns 0 before any tick has been counted, which also avoids dividing by zero. For
		/// example, 2000 ms elapsed over 4 ticks gives 500.
		/// </summary>
		public long EstimatedTimeMsec()
		{
			if (_tactCount == 0) return 0;
			return stopwatch.ElapsedMilliseconds / _tactCount;
		}
	}

    public static class IdentificationClass
    {
        public struct IdentificationAndName
        {
            public readonly string ImageName;
            public readonly ImageIdentification Identification;

            public IdentificationAndName(string imageName, byte[] identificationBytes)
            {
                Identification = new ImageIdentification(identificationBytes);
                ImageName = imageName;
            }
        }

		/// <summary>
		/// Needs at least 22 bytes, because 16 bytes are copied from offset 6. A shorter or null
		/// image makes Array.Copy throw, and the catch turns that into false. An image that parses
		/// is accepted only for version 0, 3 or 5 and above, and only for the Passport, Som, Usb or
		/// GprsModem image type.
		/// </summary>
		public static bool TryGetImageIdentification(ImageAndName image, out IdentificationAndName identification)
		{
			identification = new IdentificationAndName();
            try
            {
                var identificationBytes = new byte[16]; 
                Array.Copy(image.Image, 6, identificationBytes, 0, 16);
                identification = new IdentificationAndName(image.Name, identificationBytes);
            }
            catch {
                return false;
            }
			return (identification.Identification.Version == 0 || identification.Identification.Version == 3 || identification.Identification.Version >= 5)
                   && (identification.Identification.ImageType == ImageType.Passport || identification.Identification.ImageType == ImageType.Som
                       || identification.Identification.ImageType == ImageType.Usb || identification.Identification.ImageType == ImageType.GprsModem);
		}

		public static bool TryGetImageIdentification(Stream stream, out IdentificationAndName identification)
		{
			return TryGetImageIdentification(stream, string.Empty, out identification);
		}

		/// <summary>
		/// Reads just the 22 header bytes from the stream's current position, so a caller scanning
		/// several candidates gets a quick answer. Streams shorter than 22 bytes, and any
		/// exception, give false.
		/// </summary>
		public static bool TryGetImageIdentification(Stream stream, string fileName, out IdentificationAndName identification)
		{
			identification = new IdentificationAndName();
			try
			{
				if (stream.Length < 22) return false;
				var image = new ImageAndName {Name = fileName, Image = new byte[22]};
				stream.Read(image.Image, 0, 22);
				return TryGetImageIdentification(image, out identification);
			}
			catch
			{
				
			}
			return false;
		}
    }

    public static class ImageClass 
    {
		private const string SUBPARTITION_NAME = "ImageClass";

        /// <summary>
        /// Throws if there are no images or if any image header fails to parse. Returns Unknown
        /// when the images' types are mixed or unsupported, and in that case the identifications
        /// are still handed back.
        /// </summary>
        public static ImageType GetImageMode(DevType deviceType, ImageAndName[] imageNames, ILog log, IFrameWork frameWork, out IdentificationClass.IdentificationAndName[] identifications) 
		{
			ImageType mode;
			TryGetValidImageIdentifications(imageNames, frameWork, out mode, out identifications, log);
			return mode;
        }

		#region TryGetValidImageIdentifications
		private static void TryGetValidImageIdentifications(ImageAndName[] imageNames, IFrameWork frameWork, out ImageType mode, out IdentificationClass.IdentificationAndName[] identifications, ILog log)
		{
			identifications = GetImageIdentifications(imageNames);
			if (identifications == null)
			{
				// Turns a null from GetImageIdentifications into an exception, which covers both a
				// null or empty image list and any single bad header.
				throw new Exception(frameWork.GetString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Image_Identification_not_valid", "Image Identification not valid!")); 
			}
			foreach (var identification in identifications)
			{
				log.WriteInfo(0, 0, "Image {0} info: {1}", identification.ImageName, identification.Identification);
			}
			mode = ValidateImageIdentifications(identifications);
		}

		/// <summary>
		/// Returns the first identification, in array order, that matches the device. When the
		/// version components cannot be read, identification stays null. When they are read but
		/// nothing matches, it is set to a default-valued struct and the method returns false.
		/// </summary>
		public static bool TryGetValidImage(IdentificationClass.IdentificationAndName[] identifications,
			ImageType mode, DevType deviceType, DeviceDataEx deviceEx, IDevTypeRef devTypeRef, ILog log,
			out IdentificationClass.IdentificationAndName? identification)
		{
			identification = null;
			ushort somType;
			byte somSoftMod;
			byte somSubtype;
			byte somVer;
			uint hardConfig;
			bool hasModuleInfo;
			
			if (!TryGetVersionComponents(mode, deviceType, deviceEx, devTypeRef,
					out somType, out somSoftMod, out somSubtype, out somVer, out hardConfig, out hasModuleInfo))
			{
				return false;
			}
			switch (mode)
			{
				case ImageType.Som:
				case ImageType.Usb:
					log.WriteInfo(0, 0, "Device Type : {5}  LogicalId : {6} som info: SomType = {0}, SomSubType = {1}, SomSoft = {2}, SomHard = {3}, SomVer = {4}", somType, somSubtype, somSoftMod, hardConfig, somVer, deviceType.ToString(), deviceEx.Id);
					break;
				case ImageType.Passport:
					log.WriteInfo(0, 0, "Device Type : {4}  Id : {5} main info: TypeId = {0}, SubType2 = {1}, Passport_21 = {2}, SubType1 = {3}", deviceType.TypeId, 0xFF & deviceType.SubType2, deviceEx.Passport[21], deviceType.SubType1, deviceType.ToString(), deviceEx.Id);
					break;
				case ImageType.GprsModem:
					log.WriteInfo(0, 0, "GPRS modem SoftExtent={0} SoftBuild={1}", somSoftMod, somVer);
					break;
					default:
					throw new InvalidOperationException(string.Format("ImageType.{0} is not expected", mode));
			}
			foreach (var identificationAndName in identifications)
			{
				if (IsIdentificationCompatible(identificationAndName, mode, deviceType, deviceEx,
					somType, somSoftMod, somSubtype, somVer, hardConfig, hasModuleInfo))
				{
					identification = identificationAndName;
					return true;
				}
			}
			identification = new IdentificationClass.IdentificationAndName();
			return false;
		}

		/// <summary>
		/// Fills the version outputs from the device data for the given image type, and returns
		/// false when that data is missing. Every output starts at zero, so any branch that leaves
		/// a field unset reports 0.
		/// </summary>
		internal static bool TryGetVersionComponents(ImageType imageType, DevType devType, DeviceDataEx deviceData, IDevTypeRef devTypeRef,
			out ushort somType, out byte somSoftMod, out byte somSubtype, out byte somVer, out uint hardConfig, out bool hasModuleInfo)
		{
			somType = 0;
			somSoftMod = 0;
			somSubtype = 0;
			somVer = 0;
			hardConfig = 0;
			hasModuleInfo = false;
			switch (imageType)
			{
				case ImageType.Som:
					// When the device model has the module-info object, only CoMoInfo is used. If
					// CoMoInfo is absent in that case, the SomVersion string is not tried and the
					// method returns false.
					hasModuleInfo = devTypeRef.CheckCosemObject(devType, 1, ImageTransferClientLogic.PlmInfoObjectLn);
					if (hasModuleInfo)
					{
						if (deviceData.CoMoInfo.HasValue)
						{
							somType = deviceData.CoMoInfo.Value.DevType;
							somSoftMod = deviceData.CoMoInfo.Value.SoftMinor;
							somVer = deviceData.CoMoInfo.Value.SoftBuild;
							hardConfig = deviceData.CoMoInfo.Value.HardVer;

							// A CoMoInfo that reports both DevType and HardVer as zero is replaced
							// by the fixed values 7001 and 5 before matching.
							if (somType == 0 && hardConfig == 0)
							{
								somType = 7001;
								hardConfig = 5;
							}
							return true;
						}
					}
					else if (!string.IsNullOrEmpty(deviceData.SomVersion))
					{
						// Expects the form "prefix:version", where the prefix is matched
						// case-insensitively. A string without a colon makes somVerParts[1] throw,
						// the catch absorbs it, and the method returns false.
						var somVerParts = deviceData.SomVersion.Split(':');
						switch (somVerParts[0].ToUpper())
						{
							case "LV":
								somType = 7001;
								break;
							case "GPRS":
								somType = 7004;
								break;
							default:
								return false;
						}

						try
						{
							var somVersion = new Version(somVerParts[1]);
							somSoftMod = (byte)somVersion.Minor;
							somSubtype = (byte)somVersion.Build;
							somVer = (byte)somVersion.Revision;
							return true;
						}
						catch
						{
						}
					}
					break;
				case ImageType.Passport:
					// A passport image needs nothing except the passport bytes themselves, so
					// every numeric output stays zero.
					if (deviceData.Passport != null)
					{
						return true;
					}
					break;
				case ImageType.Usb:
					hasModuleInfo = devTypeRef.CheckCosemObject(devType, 1, ImageTransferClientLogic.UsbInfoObjectLn);
					if (hasModuleInfo && deviceData.CoMoInfo.HasValue)
					{
						somType = deviceData.CoMoInfo.Value.DevType;
						somSoftMod = deviceData.CoMoInfo.Value.SoftMinor;
						somVer = deviceData.CoMoInfo.Value.SoftBuild;
						hardConfig = deviceData.CoMoInfo.Value.HardVer;
						return true;
					}
					break;
				case ImageType.GprsModem:
					if (deviceData.CoMoInfo.HasValue)
					{
						somSoftMod = deviceData.CoMoInfo.Value.SoftExtent;
						somVer = deviceData.CoMoInfo.Value.SoftBuild;
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Matches one identification against the device's components. Software versions are
		/// checked inclusively against MinSoftVer..MaxSoftVer: with a range of 3..7, a device
		/// version of 5 matches and 8 does not.
		/// </summary>
		internal static bool IsIdentificationCompatible(IdentificationClass.IdentificationAndName identification,
			ImageType imageType, DevType devType, DeviceDataEx deviceData,
			ushort somType, byte somSoftMod, byte somSubtype, byte somVer, uint hardConfig, bool hasModuleInfo)
		{
			switch (imageType)
			{
				case ImageType.Som:
				case ImageType.Usb:
					// With module info, HardConfig is compared and the subtype is not. Without it,
					// DevSubType is compared and HardConfig is not.
					if (hasModuleInfo)
					{
						if (somType == identification.Identification.DevType && somSoftMod == identification.Identification.SoftMod
							&& hardConfig == identification.Identification.HardConfig &&
							somVer >= identification.Identification.MinSoftVer && somVer <= identification.Identification.MaxSoftVer)
						{
							return true;
						}
					}
					else
					{
						if (somType == identification.Identification.DevType && somSubtype == identification.Identification.DevSubType && somSoftMod == identification.Identification.SoftMod && somVer >= identification.Identification.MinSoftVer && somVer <= identification.Identification.MaxSoftVer)
						{
							return true;
						}
					}
					break;
				case ImageType.Passport:
					// An identification whose DevType is 65534 matches any passport device without
					// further checks.
					if (identification.Identification.DevType == 65534) return true;
					// Only the low byte of SubType2 is compared. A DevSubType of 0 in the image
					// accepts any subtype. Passport byte 21 must equal HardConfig, and SubType1
					// must lie within the version range.
					if (devType.TypeId == identification.Identification.DevType
						&& ((0xFF & devType.SubType2) == identification.Identification.DevSubType || identification.Identification.DevSubType == 0)
						&& deviceData.Passport[21] == identification.Identification.HardConfig
						&& devType.SubType1 >= identification.Identification.MinSoftVer && devType.SubType1 <= identification.Identification.MaxSoftVer)
					{
						return true;
					}
					break;
				case ImageType.GprsModem:
					// GPRS modem images must carry DevType 8004. Only SoftMod and the version
					// range are then compared against the device.
					if (8004 == identification.Identification.DevType
						&& somSoftMod == identification.Identification.SoftMod
						&& somVer >= identification.Identification.MinSoftVer && somVer <= identification.Identification.MaxSoftVer)
					{
						return true;
					}
					break;
			}
			return false;
		}

        #endregion TryGetValidImageIdentifications

		#region ValidateImageIdentifications
		/// <summary>
		/// Gives Unknown for a null or empty array, for a first type outside the four supported
		/// ones, or for mixed types. For example, [Som, Usb] gives Unknown and [Som, Som] gives
		/// Som.
		/// </summary>
		internal static ImageType ValidateImageIdentifications(IdentificationClass.IdentificationAndName[] identifications)
		{
			if (identifications == null || identifications.Length == 0)
			{
				return ImageType.Unknown;
			}
			var firstImageType = identifications[0].Identification.ImageType;
			if ((firstImageType != ImageType.Passport && firstImageType != ImageType.Som && firstImageType != ImageType.Usb && firstImageType != ImageType.GprsModem) 
				|| !identifications.All(identification => identification.Identification.ImageType == firstImageType))
			{
				return ImageType.Unknown;
			}
			return firstImageType;
		}
		#endregion ValidateImageIdentifications

		private static IdentificationClass.IdentificationAndName[] GetImageIdentifications(ImageAndName[] images)
		{
			if (images == null || images.Length == 0)
			{
				return null;
			}
			var identifications = new IdentificationClass.IdentificationAndName[images.Length];
			// The Where predicate writes each parsed header into identifications[index] through
			// the out argument. Any() stops at the first failure, and that failure makes the whole
			// result null.
			if (images.Where((image, index) => !IdentificationClass.TryGetImageIdentification(image, out identifications[index])).Any())
			{
				return null;
			}
			return identifications;
		}
	}

    public class ImageTransferTextEventArgs : EventArgs
    {
		public string Text { get; private set; }
        public TextType TextType { get; private set; }

		public ImageTransferTextEventArgs(string text, TextType textType)
		{
			Text = text;
			TextType = textType;
		}
	}
}
