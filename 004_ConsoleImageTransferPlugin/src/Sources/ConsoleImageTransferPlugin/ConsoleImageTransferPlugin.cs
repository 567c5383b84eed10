/*
 * Adds console commands, with the prefix "IT", that set up and run an image transfer through
 * ImageTransferClientLogic. Init picks the device request manager and device type reference out of
 * the plugin list. StartupComplete builds the transfer logic from them and from PluginConfig, then
 * subscribes to their events, and BeginShutdown removes those subscriptions. The setting commands
 * store their values in fields under _lock. Run takes a copy of those values, starts the transfer
 * and blocks on _itFinished until an event handler signals it, then returns _itResult, which error
 * handlers may have cleared.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using DorlaNex.Wrapper;
using Add.DevTypeRef;
using Add.ImageFileReader;
using Add.ImageTransferCli.Logic;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using Add.PlugIn;
using Add.Transfering;
using Console = System.Console;

namespace SoldeMex.ConsoleImageTransfer
{
	[PlugIn("Console Image Transfer", "Console")]
	public class ConsoleImageTransferPlugin : MarshalByRefObject, IPlugIn, IConsolePlugin
	{
		private const string SUBPARTITION_NAME = "ConsoleImageTransfer";

		[Config]
		public PluginConfig ImageTransferProperty;

		private ILog _log;
		private IFrameWork _frameWork;
		private IDevTypeRef _devTypeRef;
		private IDeviceRequestManager _devRequestMngr;

		private readonly Object _lock = new Object();

		// image transfer
		private ImageTransferClientLogic _imageTransferClientLogic;
		/// <summary>
		/// Starts signalled, so a wait blocks only after ImageTransferStart has reset it for a run.
		/// </summary>
		private ManualResetEvent _itFinished = new ManualResetEvent(true);
		/// <summary>
		/// Set true at the start of each run and cleared by a load failure, a start exception or
		/// any ProgressError event; read once the wait ends.
		/// </summary>
		private bool _itResult;
		private string _imageFile;
		private bool _isBroadcast;
		private bool _needToCheckImage;
		/// <summary>
		/// Null means no activation time was given and is passed as null to Start.
		/// </summary>
		private DateTime? _activateTime;
		private bool _stopAfterStartActivation;

		private const string PREFIX = "IT";
		private const string DATE_FORMAT = "yyyy.MM.dd";
		private const string DATE_TIME_FORMAT = "yyyy.MM.dd HH:mm";

		#region IPlugIn Members

		public PluginResult ConfigComplete()
		{
			return PluginResult.Success;
		}

		/// <summary>
		/// If a component implements an interface more than once in the list, the last one found is
		/// kept. A missing request manager is reported before a missing type reference, so when
		/// both are missing only the first warning is logged. StartupComplete uses both references
		/// without checking them.
		/// </summary>
		public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
		{
			_frameWork = frameWork;
			_log = frameWork.GetLog(SUBPARTITION_NAME);

			foreach (IPlugIn component in components)
			{
				if (component is IDevTypeRef)
				{
					_devTypeRef = (IDevTypeRef)component;
				}
				if (component is IDeviceRequestManager)
				{
					_devRequestMngr = (IDeviceRequestManager)component;
				}
			}
			if (_devRequestMngr == null)
			{
				_log.WriteWarning(0, 0ul, "Device Request Manager plugin not found!");
				return PluginResult.Warning;
			}
			if (_devTypeRef == null)
			{
				_log.WriteWarning(0, 0ul, "Device Type Reference plugin not found!");
				return PluginResult.Warning;
			}

			return PluginResult.Success;
		}

		public PluginResult StartupComplete()
		{
			// The logic gets the configured timeout, status-poll attempts and interval, and block
			// retry limit, plus a wrapper around the request manager and the log.
			_imageTransferClientLogic = new ImageTransferClientLogic(_frameWork, new ImageReader(), _log, false, ImageTransferProperty.ConnectionTimeoutSec, DevType.NullValue, new DCWrapper(_devRequestMngr, _log), ImageTransferProperty.AttemptsGetImageStatus, ImageTransferProperty.ImageStatusTime, ImageTransferProperty.ImageBlockSendAttemptsLimit, _devRequestMngr, _devTypeRef);

			// Device type changes and connection state are passed on to the transfer logic by the
			// handlers below.
			_devRequestMngr.DevType += OnDevReqManagerDevType;
			_devRequestMngr.StateChanged += OnDevReqManagerDevConnected;

			_imageTransferClientLogic.InProgress += OnImageTransferLogicInProgress;
			_imageTransferClientLogic.ProgressFinished += OnImageTransferLogicProgressFinished;
			_imageTransferClientLogic.Message += OnImageTransferLogicMessage;
			_imageTransferClientLogic.Status += OnImageTransferLogicStatus;
			_imageTransferClientLogic.TxtFile += OnImageTransferLogicTxtFile;
			_imageTransferClientLogic.StepChanged += OnImageTransferLogicStepChanged;
			_imageTransferClientLogic.ProgressBlocksTransfered += OnImageTransferLogicProgressBlocksTransfered;
			_imageTransferClientLogic.ProgressError += OnImageTransferLogicProgressError;
			_imageTransferClientLogic.ProgressChanged += OnImageTransferLogicProgressChanged;

			return PluginResult.Success;
		}

		/// <summary>
		/// Each source is checked for null because Init or StartupComplete may not have assigned
		/// it. Events are removed before CleanUp so that no handler runs during teardown.
		/// </summary>
		public void BeginShutdown()
		{
			if (_devRequestMngr != null)
			{
				_devRequestMngr.DevType -= OnDevReqManagerDevType;
				_devRequestMngr.StateChanged -= OnDevReqManagerDevConnected;
			}

			if (_imageTransferClientLogic != null)
			{
				_imageTransferClientLogic.InProgress -= OnImageTransferLogicInProgress;
				_imageTransferClientLogic.ProgressFinished -= OnImageTransferLogicProgressFinished;
				_imageTransferClientLogic.Message -= OnImageTransferLogicMessage;
				_imageTransferClientLogic.Status -= OnImageTransferLogicStatus;
				_imageTransferClientLogic.TxtFile -= OnImageTransferLogicTxtFile;
				_imageTransferClientLogic.StepChanged -= OnImageTransferLogicStepChanged;
				_imageTransferClientLogic.ProgressBlocksTransfered -= OnImageTransferLogicProgressBlocksTransfered;
				_imageTransferClientLogic.ProgressError -= OnImageTransferLogicProgressError;
				_imageTransferClientLogic.ProgressChanged -= OnImageTransferLogicProgressChanged;

				_imageTransferClientLogic.CleanUp();
			}
		}

		#endregion

		#region IConsolePlugin Members

		public string CommandPrefix
		{
			get
			{
				return PREFIX;
			}
		}

		/// <summary>
		/// When verifyOnly is true, only the arguments are checked and no state changes or transfer
		/// runs. The switch compares strings exactly, so case matters: "img" falls to the default,
		/// prints help and returns false. Help always returns true.
		/// </summary>
		public bool RunCommand(string command, string[] commandArgs, bool verifyOnly)
		{
			switch (command)
			{
				case "?":
				case "h":
				case "help":
					if (!verifyOnly)
					{
						ShowHelp();
					}
					break;
				case "Img":
					return SelectImg(command, commandArgs, verifyOnly);
				case "B":
					return SetBroadcast(command, commandArgs, verifyOnly);
				case "U":
					return SetUnicast(command, commandArgs, verifyOnly);
				case "CI":
					return SetNeedToCheckImage(command, commandArgs, verifyOnly);
				case "NCI":
					return SetNotNeedToCheckImage(command, commandArgs, verifyOnly);
				case "Act":
					return SelectActivateDate(command, commandArgs, verifyOnly);
				case "SA":
					return SetStopAfterStartActivation(command, commandArgs, verifyOnly);
				case "WA":
					return ResetStopAfterStartActivation(command, commandArgs, verifyOnly);
				case "Run":
					return CommandRun(command, commandArgs, verifyOnly);
				default:
					{
						ConsoleError(null, "Unkown command <{0}>", command);
						ShowHelp();
						return false;
					}
			}
			return true;
		}

		/// <summary>
		/// Needs exactly one argument. The name is stored as given and is read only when Run calls
		/// LoadImage.
		/// </summary>
		private bool SelectImg(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_imageFile = commandArgs[0];
				}
			}

			return true;
		}

		/// <summary>
		/// Like the other flag commands, any argument makes it fail. The write is locked because
		/// Run takes its copy of the settings under the same lock.
		/// </summary>
		private bool SetBroadcast(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_isBroadcast = true;
				}
			}

			return true;
		}

		private bool SetUnicast(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_isBroadcast = false;
				}
			}

			return true;
		}

		private bool SetNotNeedToCheckImage(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_needToCheckImage = false;
				}
			}

			return true;
		}

		private bool SetNeedToCheckImage(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_needToCheckImage = true;
				}
			}

			return true;
		}

		/// <summary>
		/// With no arguments the activation time is cleared. One or two arguments are joined with a
		/// space and must match "yyyy.MM.dd" or "yyyy.MM.dd HH:mm" exactly in the invariant
		/// culture, read as local time. For example, a date alone gives midnight of that day, while
		/// a date followed by an HH:mm time matches the second format. Three or more arguments are
		/// rejected.
		/// </summary>
		private bool SelectActivateDate(string command, string[] commandArgs, bool verifyOnly)
		{
			DateTime? activateTime;
			DateTime parsedTime;
			switch (commandArgs.Length)
			{
			case 0:
				activateTime = null;
				break;
			case 1:
			case 2:
				if (!DateTime.TryParseExact(String.Join(" ", commandArgs),
				                            new[] {DATE_FORMAT, DATE_TIME_FORMAT}, CultureInfo.InvariantCulture,
				                            DateTimeStyles.AssumeLocal, out parsedTime))
				{
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
				}
				activateTime = parsedTime;
				break;
			default:
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					// For zero arguments activateTime is already null, so both branches store the
					// same value.
					_activateTime = (commandArgs.Length == 0) ? null : activateTime;
				}
			}

			return true;
		}

		private bool SetStopAfterStartActivation(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_stopAfterStartActivation = true;
				}
			}

			return true;
		}

		private bool ResetStopAfterStartActivation(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_stopAfterStartActivation = false;
				}
			}

			return true;
		}

		/// <summary>
		/// Runs synchronously: the console thread waits here until the transfer's events release
		/// it.
		/// </summary>
		private bool CommandRun(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Any())
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			if (!verifyOnly)
			{
				ImageTransferStart();

				bool result = WaitForImageTransfer();
				if (!result)
				{
					ConsoleError(null, "Image Transfer error");
				}
				else
				{
					ConsoleMessage("Image Transfer complete");
				}
				return result;
			}
			return true;
		}

		private void ShowHelp()
		{
			Console.WriteLine("-{0}:h - help", PREFIX);
			Console.WriteLine("-{0}:Img [FileName] - image-file name to transfer", PREFIX);
			Console.WriteLine("-{0}:U - FirstNotTransferredBlock and sending blocks normally (default) (opposite of option B)", PREFIX);
			Console.WriteLine("-{0}:B - TransferredBlockStatus and sending blocks by broadcast (opposite of option U)", PREFIX);
			Console.WriteLine("-{0}:CI - Need to check image (default) (opposite of option NCI)", PREFIX);
			Console.WriteLine("-{0}:NCI - Not need to check image (opposite of option CI)", PREFIX);
			Console.WriteLine("-{0}:Act [yyyy.MM.dd[ HH:mm]] - local time to activate image (default: now)", PREFIX);
			Console.WriteLine("-{0}:SA - Stop after start activation (opposite of option WA)", PREFIX);
			Console.WriteLine("-{0}:WA - Wait after start activation (default) (opposite of option SA)", PREFIX);
			Console.WriteLine("-{0}:Run - transfer image", PREFIX);
		}

		/// <summary>
		/// TransferIsRunning is printed to show the logic's own state when the event fires.
		/// </summary>
		private void OnImageTransferLogicInProgress(object sender, EventArgs e)
		{
			ConsoleMessage("Started (TransferIsRunning = {0})", _imageTransferClientLogic.TransferIsRunning);
		}

		private void OnImageTransferLogicProgressFinished(object sender, EventArgs e)
		{
			ConsoleMessage("Finished (TransferIsRunning = {0})", _imageTransferClientLogic.TransferIsRunning);
			// The waiting Run is released only when the logic reports that it is no longer
			// running, so a finish event during a running transfer keeps it waiting.
			if (!_imageTransferClientLogic.TransferIsRunning)
			{
				lock (_lock)
				{
					_itFinished.Set();
				}
			}
		}

		private void OnImageTransferLogicMessage(object sender, ImageTransferTextEventArgs e)
		{
			ConsoleMessage("{0} {1}", e.TextType, e.Text);
		}

		/// <summary>
		/// Saves the cursor row and moves back to it after writing, so the next status line
		/// overwrites this one instead of scrolling.
		/// </summary>
		private void OnImageTransferLogicStatus(object sender, ImageTransferTextEventArgs e)
		{
			int cursorTop = Console.CursorTop;
			ConsoleMessage(e.Text);
			Console.CursorTop = cursorTop;
		}

		private void OnImageTransferLogicTxtFile(object sender, ImageTransferTextEventArgs e)
		{
			ConsoleMessage("Load image {0}", e.Text);
		}

		/// <summary>
		/// Every step is printed. The Start state also signals _itFinished, which releases a
		/// pending wait. The listed later steps are mapped to a step number: states after
		/// EraseImage subtract 2 from their enum value, and the others subtract 1.
		/// </summary>
		private void OnImageTransferLogicStepChanged(object sender, StepEventArgs e)
		{
			ConsoleMessage("{0} {1}", e.State, e.Message);
			switch (e.State)
			{
				default:
					return;
				case ImageTransferStep.Start:
					{
						lock (_lock)
						{
							_itFinished.Set();
						}
						break;
					}
				case ImageTransferStep.ClearStatus:
				case ImageTransferStep.SwitchClock:
				case ImageTransferStep.EraseImage:
				case ImageTransferStep.RestartClock:
				case ImageTransferStep.CheckImage:
				case ImageTransferStep.PrepareForActivate:
				case ImageTransferStep.ActivateImage:
				case ImageTransferStep.WaitImageActivateFinished:
					int stepNumber = (e.State > ImageTransferStep.EraseImage) ? (int)e.State - 2 : (int)e.State - 1;
					ProgressNextStep(stepNumber);
					break;
			}
		}

		private void ProgressNextStep(int stepNumber)
		{
		}

		private void OnImageTransferLogicProgressBlocksTransfered(object sender, BlocksTransferEventArgs e)
		{
		}

		/// <summary>
		/// Marks the run as failed but does not signal _itFinished, so Run keeps waiting for a
		/// finish or start event.
		/// </summary>
		private void OnImageTransferLogicProgressError(object sender, ErrorEventArgs e)
		{
			ConsoleError(null, "{0} (CanResume = {1})", e.Message, e.CanResume);
			lock (_lock)
			{
				_itResult = false;
			}
		}

		private void OnImageTransferLogicProgressChanged(object sender, ProgressEventArgs e)
		{
		}

		/// <summary>
		/// Copies the settings under the lock, so commands entered during the run do not change it,
		/// and resets the event and result in the same locked block. If LoadImage finds no image,
		/// the transfer is not started and the result is false. On an exception the result is
		/// cleared, the error is logged, and Stop is called on the logic.
		/// </summary>
		private void ImageTransferStart()
		{
			string imageFile;
			bool isBroadcast;
			bool needToCheckImage;
			DateTime? activateTime;
			bool stopAfterStartActivation;

			lock (_lock)
			{
				_itFinished.Reset();
				_itResult = true;
				imageFile = _imageFile;
				isBroadcast = _isBroadcast;
				needToCheckImage = _needToCheckImage;
				activateTime = _activateTime;
				stopAfterStartActivation = _stopAfterStartActivation;
			}
			try
			{
				_imageTransferClientLogic.IsBroadCast = isBroadcast;
				_imageTransferClientLogic.NeedToCheckImage = needToCheckImage;
				_imageTransferClientLogic.LoadImage(imageFile);
				if (!_imageTransferClientLogic.HaveImages)
				{
					lock (_lock)
					{
						_itResult = false;
					}
					return;
				}
				_imageTransferClientLogic.Start(activateTime, stopAfterStartActivation);
			}
			catch (Exception ex)
			{
				lock (_lock)
				{
					_itResult = false;
				}
				ConsoleError(ex, "Start Image transfer error {0}", ex.Message);
				_imageTransferClientLogic.Stop();
			}
		}

		/// <summary>
		/// Returns false without waiting when no image was loaded, which matches the early return
		/// in ImageTransferStart. Otherwise it waits with no timeout and then reads the result
		/// under the lock.
		/// </summary>
		private bool WaitForImageTransfer()
		{
			if (!_imageTransferClientLogic.HaveImages)
			{
				return false;
			}
			_itFinished.WaitOne();
			lock (_lock)
			{
				return _itResult;
			}
		}

		/// <summary>
		/// Both device handlers use _imageTransferClientLogic, which StartupComplete creates before
		/// subscribing them.
		/// </summary>
		private void OnDevReqManagerDevType(object sender, OnDevTypeEventArgs e)
		{
			_imageTransferClientLogic.DeviceTypeChanged(e.DevType);
		}

		private void OnDevReqManagerDevConnected(object sender, StateChangedEventArgs e)
		{
			_imageTransferClientLogic.DeviceConnected = e.IsConnected;
		}

		/// <summary>
		/// "T" gives the current culture's long time pattern, so each line starts with the time and
		/// the IT tag.
		/// </summary>
		private void ConsoleMessage(string txt)
		{
			Console.WriteLine("{0}    {1}: {2}", DateTime.Now.ToString("T"), PREFIX, txt);
		}

		private void ConsoleMessage(string format, params object[] args)
		{
			ConsoleMessage(String.Format(format, args));
		}

		/// <summary>
		/// Writes to the plugin log, using the exception overload when one is given, and then
		/// writes the same text to the console with an error tag.
		/// </summary>
		private void ConsoleError(Exception ex, string format, params object[] args)
		{
			string msg = String.Format(format, args);
			if (ex == null)
			{
				_log.WriteError(0, 0ul, msg);
			}
			else
			{
				_log.WriteException(0, 0ul, ex, msg);
			}
			Console.WriteLine("IT ERROR:   {0}", msg);
		}

		#endregion
	}

	/// <summary>
	/// Settings filled through the Config field and used once, in StartupComplete, to build the
	/// transfer logic.
	/// </summary>
	[Serializable]
	public class PluginConfig
	{
		/// <summary>
		/// Defaults to 3 seconds between image status requests.
		/// </summary>
		private TimeSpan _imageStatusTime = new TimeSpan(0, 0, 3);

		/// <summary>
		/// Hidden from XML and the property grid, so the value is stored and edited only through
		/// ImageStatusTimeSec.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public TimeSpan ImageStatusTime
		{
			get
			{
				return _imageStatusTime;
			}
			set
			{
				_imageStatusTime = value;
			}
		}

		[Category("Settings")]
		[Description("Wait for reget Image status (sec)")]
		public int ImageStatusTimeSec
		{
			// Truncates fractional seconds: 2.9 seconds reads back as 2.
			get
			{
				return (int)_imageStatusTime.TotalSeconds;
			}
			set
			{
				_imageStatusTime = TimeSpan.FromSeconds(value);
			}
		}

		[Category("Settings")]
		[Description("Number of attempts to get Image status")]
		public int AttemptsGetImageStatus { get; set; } = 300;

		[Category("Settings")]
		[Description("Connection timeout (sec)")]
		public int ConnectionTimeoutSec { get; set; } = 30;

		[Category("Settings")]
		[Description("Number of attempts to send image block")]
		public int ImageBlockSendAttemptsLimit { get; set; } = 3;
	}
}
