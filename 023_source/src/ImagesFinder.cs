/*
 * Scans a folder tree for image files, including those inside zip archives, and keeps only images
 * that fit the connected device. Each candidate's header is read, and a GET request for the
 * matching device info object goes through the request manager. The scan thread then blocks on an
 * AutoResetEvent until the Receive callback stores the reply in _deviceDataEx and signals the
 * event. The reply is then checked with ImageClass.TryGetVersionComponents and
 * IsIdentificationCompatible. _devType, _imageType and _deviceDataEx are shared between the scan
 * and the callback, so only one check can be in flight per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SelraNix;
using Add.DevTypeRef;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using Add.Transfering;
using Add.ImageTransferCli.Logic;

namespace Add.ImageTransferClient.Logic {

	public class ImagesFinder : IDeviceRequestManagerCliEx, IDeviceRequestManagerCli
	{
		private readonly IDevTypeRef _devTypeRef;
		private readonly IDeviceRequestManager _devRequestMngr;
		private readonly ILog _logger;
		private DevType _devType;
		/// <summary>
		/// Starts unsignalled. CheckImageStream waits on it after each request, and Receive sets it
		/// in its finally block.
		/// </summary>
		private readonly AutoResetEvent _waitHandler = new AutoResetEvent(false);
		private ImageType _imageType;
		private DeviceDataEx? _deviceDataEx;
		/// <summary>
		/// Starts at 128, so the first SendGetRequest increments it to 129, wraps it to 0, and
		/// later requests cycle through 0..15.
		/// </summary>
		private byte _invokeId = 128;
		public ImagesFinder(IDeviceRequestManager devRequestMngr, IDevTypeRef devTypeRef, ILog logger)
		{
			_devRequestMngr = devRequestMngr;
			_devTypeRef = devTypeRef;
			_logger = logger;
		}

		public ImageLocation[] FindImages(string folderPath, string filter, DevType devType)
		{
			return this.FindImages(folderPath, filter, null, devType);
		}

		/// <summary>
		/// Returns an empty array without touching the file system when the device is not
		/// connected. _devType is stored first because CheckImageStream reads it for every
		/// candidate.
		/// </summary>
		public ImageLocation[] FindImages(string folderPath, string filter, string[] excludeFile, DevType devType)
		{
			_devType = devType;
			if (!_devRequestMngr.IsConnected)
			{
				return new ImageLocation[0];
			}
			return FindImages(folderPath, filter, CheckImageStream, excludeFile);
		}

		private static ImageLocation[] FindImages(string folderPath, string filter,
			Func<Stream, bool> validator, string[] excludeFile)
		{
			List<ImageLocation> files = new List<ImageLocation>();
			foreach (string filePath in GetFileName(folderPath, filter))
			{
				// Exclusions are compared by exact string equality with the full paths that
				// Directory.GetFiles returns.
				if (excludeFile != null && excludeFile.Any(x => x == filePath)) continue;
				// For a zip archive, one ImageLocation with IsZip set is added for each name that
				// ZipUtil.GetFilesName returns, with the archive path stored as FilePath.
				if (Path.GetExtension(filePath).ToLower() == ".zip")
				{
					IEnumerable<string> zipNames = ZipUtil.GetFilesName(filePath, validator);
					foreach (var name in zipNames)
						files.Add(new ImageLocation(name, filePath, true));
				}
				else
				{
					using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
					{
						if (validator(stream))
						{
							files.Add(new ImageLocation(Path.GetFileName(filePath), filePath));
						}
					}
				}
			}
			return files.ToArray();
		}

		/// <summary>
		/// Splits the filter on '|' and ';' and searches all subdirectories for each pattern. A
		/// file that matches two patterns, as "*.bin|*.*" would allow, is yielded twice.
		/// </summary>
		private static IEnumerable<string> GetFileName(string folderPath, string filter)
		{
			return from filterPart in filter.Split(new[] { '|', ';' })
				   from file in Directory.GetFiles(folderPath, filterPart, SearchOption.AllDirectories)
				   select file;
		}

		/// <summary>
		/// Runs once per candidate and can block the caller until the device answers, because
		/// WaitOne has no timeout.
		/// </summary>
		protected bool CheckImageStream(Stream stream)
		{
			IdentificationClass.IdentificationAndName identification;
			if (IdentificationClass.TryGetImageIdentification(stream, out identification))
			{
				_imageType = ImageClass.ValidateImageIdentifications(new[] {identification});
				if (_imageType == ImageType.Unknown)
				{
					return false;
				}
				_logger.WriteInfo(0, 0, "Check Image Type:{0}", _imageType);
				switch (_imageType)
				{
					case ImageType.Passport:
						SendGetRequest(ImageTransferClientLogic.PassportObjectLn, 2);
						break;
					case ImageType.Som:
						{
							// A Som image with DevType 7004 is accepted without asking the device.
							if (identification.Identification.DevType == 7004)
							{
								return true;
							}
							// Asks for the module-info object when the device model has it, and
							// for the version-string object otherwise. Receive picks its parser
							// with the same check.
							var plmLn = _devTypeRef.CheckCosemObject(_devType, 1,
								ImageTransferClientLogic.PlmInfoObjectLn)
								? ImageTransferClientLogic.PlmInfoObjectLn
								: ImageTransferClientLogic.PlmVersionObjectLn;
							SendGetRequest(plmLn, 2);
							break;
						}
					case ImageType.Usb:
						{
							if (_devTypeRef.CheckCosemObject(_devType, 1, ImageTransferClientLogic.UsbInfoObjectLn))
							{
								SendGetRequest(ImageTransferClientLogic.UsbInfoObjectLn, 2);
							}
							else
								_waitHandler.Set();
							break;
						}
					case ImageType.GprsModem:
						SendGetRequest(ImageTransferClientLogic.GprsModuleFirmwareVersionLn, -1);
						break;
				}
				_waitHandler.WaitOne();
				// Receive clears _deviceDataEx before handling a reply, so a timeout, an error or
				// a failed data result all end up here as false.
				if (!_deviceDataEx.HasValue)
				{
					return false;
				}
				ushort somType;
				byte somSoftMod;
				byte somSubtype;
				byte somVer;
				uint hardConfig;
				bool hasModuleInfo;
				if (ImageClass.TryGetVersionComponents(_imageType, _devType, _deviceDataEx.Value, _devTypeRef,
					out somType, out somSoftMod, out somSubtype, out somVer, out hardConfig, out hasModuleInfo))
				{
					return ImageClass.IsIdentificationCompatible(identification, _imageType, _devType, _deviceDataEx.Value,
						somType, somSoftMod, somSubtype, somVer, hardConfig, hasModuleInfo);
				}
			}
			
			return false;
		}
		/// <summary>
		/// Called by the request manager with the device's reply. It parses the reply according to
		/// the _imageType set by CheckImageStream, and the finally block always releases the
		/// waiting scan, even when an exception is thrown.
		/// </summary>
		void IDeviceRequestManagerCliEx.Receive(ulong reqId, global::SelraNix.CosemApdu requestApdu, global::SelraNix.CosemApdu responseApdu, bool priority, bool isBroadcast, global::Add.InterfacesEx.ResponseCode responseCode, string errorText)
		{
			_logger.WriteInfo(0, 0, "Receive requestId={0} response={1}", reqId, responseCode);
			_deviceDataEx = null;
			try
			{
				switch (responseCode)
				{
					case ResponseCode.Ok:
						if (responseApdu is GetResponseNormalApdu getResponseNormalApdu)
						{
							if (getResponseNormalApdu.Result.Result == DataAccessResult.Success)
							{
								switch (_imageType)
								{
									case ImageType.Passport:
										// The passport octet string becomes the passport bytes of
										// a DeviceDataEx, with no CoMoInfo and an empty version
										// string.
										_deviceDataEx = new DeviceDataEx(0, getResponseNormalApdu.Result.Value.OctetString.ToArray(), string.Empty);
										_logger.WriteInfo(0, 0, "Get Passport - Ok");
										break;
									case ImageType.Som:
										if (_devTypeRef.CheckCosemObject(_devType, 1, ImageTransferClientLogic.PlmInfoObjectLn))
										{
											var coMoInfo = new CoMoInfo(getResponseNormalApdu.Result.Value);
											_deviceDataEx = new DeviceDataEx(0, null, string.Empty, coMoInfo);
										}
										else
										{
											var bytes = getResponseNormalApdu.Result.Value.OctetString.ToArray();
											// Without the module-info object, the reply is an
											// ASCII string that TryGetVersionComponents later
											// splits into a prefix and a version.
											var somVerStr = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
											_deviceDataEx = new DeviceDataEx(0, null, somVerStr);
										}
										_logger.WriteInfo(0, 0, "Get Som Version - Ok");
										break;
									case ImageType.Usb:
										if (_devTypeRef.CheckCosemObject(_devType, 1, ImageTransferClientLogic.UsbInfoObjectLn))
										{
											var coMoInfo = new CoMoInfo(getResponseNormalApdu.Result.Value);
											_deviceDataEx = new DeviceDataEx(0, null, string.Empty, coMoInfo);
										}
										_logger.WriteInfo(0, 0, "Get USB Version - Ok");
										break;
									case ImageType.GprsModem:
										// The bytes of the unsigned value are reversed, so on a
										// little-endian machine index 0 holds the most significant
										// byte. They are passed to CoMoInfo from index 3 down to
										// index 0.
										var versionBytes = BitConverter.GetBytes(getResponseNormalApdu.Result.Value.DoubleLongUnsigned);
										Array.Reverse(versionBytes);
										var info = new CoMoInfo(0, 0, versionBytes[3], versionBytes[2], versionBytes[1],
											versionBytes[0], 0);
										_deviceDataEx = new DeviceDataEx(0, null, string.Empty, info);

										_logger.WriteInfo(0, 0, "Get GPRS Version - Ok");
										break;
								}
							}
							else
								_logger.WriteError(0, 0, "Received result {0}", getResponseNormalApdu.Result.Result);
						}
						else
						{
							var errMessage = string.Format("ResponseApdu of type {0} is not expected", responseApdu.GetType());
							_logger.WriteError(0, 0, errMessage);
							throw new InvalidOperationException(errMessage);
						}
						break;
					case ResponseCode.Timeout:
					case ResponseCode.Error:
						_logger.WriteInfo(0, 0, "Response error:{0}", errorText);
						break;
					default:
						_logger.WriteError(0, 0, string.Format("ResponseCode {0} is not expected", responseCode));
						throw new InvalidOperationException(string.Format("ResponseCode {0} is not expected", responseCode));
				}
			}
			finally
			{
				_waitHandler.Set();
			}
		}
		
		void IDeviceRequestManagerCli.Receive(ulong reqId, byte[] buf)
		{
			//not used
		}

		/// <summary>
		/// Builds a normal GET request for the given attribute of the object with logical name ln
		/// and sends it with this instance as the reply target. The reply comes back through
		/// IDeviceRequestManagerCliEx.Receive.
		/// </summary>
		private void SendGetRequest(byte[] ln, sbyte attributeId)
		{
			_invokeId++;
			if (_invokeId >= 16) _invokeId = 0;
			var invokeIdAndPriority = new InvokeIdAndPriority(_invokeId, true, false);
			var att = new AttributeDescriptor(1, ln, attributeId);
			var req = new AttributeDescriptorWithSelection(att);
			GetRequestNormalApdu grnApdu = new GetRequestNormalApdu(invokeIdAndPriority, req);
			_devRequestMngr.Send(grnApdu, true, this);
		}
	}

	[Serializable]
	public struct ImageLocation
	{
		public string Name;
		public string FilePath;
		public bool IsZip;

		public ImageLocation(string imgName, string filePath)
			: this(imgName, filePath, false)
		{
		}

		public ImageLocation(string imgName, string filePath, bool isZip)
		{
			Name = imgName;
			FilePath = filePath;
			IsZip = isZip;
		}

		/// <summary>
		/// Zip entries show their archive's file name in parentheses, for example
		/// "fw.bin(images.zip)". Plain files show only their name.
		/// </summary>
		public override string ToString()
		{
			if (IsZip)
			{
				return string.Format("{0}({1})", Name, Path.GetFileName(FilePath));
			}
			return Name;
		}
	}
}
