using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Add.MELTARIX;
using SoldeMex.RequestManager;
using Add.CCService;
using SelraNix;
using DorlaNex.Common.Types;
using Add.Interfaces;
using Add.Interfaces.Windows;
using static Add.Interfaces.Windows.Log;
using Add.InterfacesEx;
using Add.PlugIn;
using Add.SIMS.WebApi.Client;
using Add.Utilities;
using DevType = Add.DevTypeRef.DevType;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;

namespace SoldeMex.ConsoleRequestManager
{
	/// <summary>
	/// Менеджер запросов на уровне приложения.
	/// </summary>
	[PlugIn("Console Request Manager", "Console")]
	public class ConsoleRequestManagerPlugin : MarshalByRefObject, IUniqueService, IPlugIn, IConsolePlugin, IDeviceRequestManager
	{
		/// <summary>
		/// Конфигурация.
		/// </summary>
		[Config]
		public PluginConfig Config;

		private readonly FictiveObjectsProcessor _fictiveObjectsProcessor = new FictiveObjectsProcessor();

		/// <summary>
		/// Ссылка на журнал.
		/// </summary>
		private ILog _logger;

		/// <summary>
		/// Ссылка на фреймворк.
		/// </summary>
		private IFrameWork _frameWork;

		private IDevTypeRef _devTypeRef;

		/// <summary>
		/// Синхронизация доступа к внутренним данным.
		/// </summary>
		private readonly object _lock = new object();

		/// <summary>
		/// Ссылка на менеджер запросов.
		/// </summary>
		private RequestManager.RequestManager _requestManager;

		/// <summary>
		/// Ссылка на интерфейс транспорта.
		/// </summary>
		private ITransport _transport;

		/// <summary>
		/// WebSevice для доступа к SIMS
		/// </summary>
		private IWebApiServiceClient _webApiServiceClient;

		/// <summary>
		/// Состояние соединения.
		/// </summary>
		private RequestManager.ConnectionState _state = RequestManager.ConnectionState.Disconnected;

		/// <summary>
		/// Состояние устройства.
		/// </summary>
		private Dictionary<string, object> _deviceInfo = new Dictionary<string, object>();

		/// <summary>
		/// Хранение запросов
		/// </summary>
		RequestsList _requests;

		/// <summary>
		/// Флаг наличия пакета в очереди
		/// </summary>
		AutoResetEvent _queueChanged = new AutoResetEvent(false);

		/// <summary>
		/// Флаг пероподкючения к устройству.
		/// </summary>
		private bool _reconnect = false;

		/// <summary>
		/// Период получения признака наличия пакета в очереди
		/// </summary>
		private TimeSpan _queueCheckPeriod = TimeSpan.FromMilliseconds(100);

		/// <summary>
		/// Client-ID
		/// </summary>
		private byte _clientId = 1;

		/// <summary>
		/// Поддерживаемые варианты установления ассоциации
		/// </summary>
		private AssosiationSupportType _applicationAssociationSupport = AssosiationSupportType.Enabled;

		/// <summary>
		/// Способ аутентификации
		/// </summary>
		private AuthenticationLevel _authenticationLevel = AuthenticationLevel.Low;

		/// <summary>
		/// Политика конфиденциальности
		/// </summary>
		private SecurityPolicy _securityPolicy = SecurityPolicy.NotImposed;

		/// <summary>
		/// Пароль для LLS
		/// </summary>
		private string _securityPassword = null;

		/// <summary>
		/// Глобальный ключ для точек общего доступа
		/// </summary>
		private byte[] _globalUnicastKey = null;

		/// <summary>
		/// Глобальный ключ для широковещательных точек общего доступа
		/// </summary>
		private byte[] _globalBroadcastKey = null;

		/// <summary>
		/// Ключ Аутентификации
		/// </summary>
		private byte[] _authenticationKey = null;

		/// <summary>
		/// Закрытый ключ клиента
		/// </summary>
		private ECPrivateKeyParameters _privKeyWrpr;

		/// <summary>
		/// Сертификат клиента
		/// </summary>
		private X509Certificate _pubKeyWrpr;

		/// <summary>
		/// Использование значения maxBlockSize из привязки
		/// </summary>
		private bool _useMaxBlockSizeFromAa = true;


		/// <summary>
		/// Размер блока, если не используется значение из привязки (по умолчанию 2000)
		/// </summary>
		private int _defaultBlockTransferMaxSize = 2000;


		/// <summary>
		/// Конверитировать из строки ключ
		/// </summary>
		/// <param name="s">Строка с ключем</param>
		/// <returns>Ключ</returns>
		public static byte[] StringToKey(string s)
		{
			try
			{
				byte[] result = ReadableByteConverter.StringToByteArray(s, ' ', ',', '.', '-', '\t', '\r', '\n');
				// Only keys that convert to exactly 16 bytes are accepted. For example, input that
				// yields 15 or 17 bytes gives null, as does input the converter rejects with
				// ArgumentException.
				if (result.Length != 16)
					return null;
				return result;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public ConsoleRequestManagerPlugin()
		{
			// The queue thread starts before Init and runs for the life of the process. It does
			// nothing until the state becomes Connected.
			Thread queueThread = new Thread(QueueThread);
			queueThread.IsBackground = true;
			queueThread.Start();
		}

		/// <summary>
		/// Уникальный идентификатор сервиса.
		/// </summary>
		public string UniqueID
		{
			get
			{
				return this.GetType().FullName;
			}
		}

		/// <summary>
		/// Функция вызывается после окончания конфигурации всех плагинов.
		/// </summary>
		/// <returns>Код ошибки. Плагин возвращает код ошибки <c>_PluginResult_</c>.</returns>
		public PluginResult ConfigComplete()
		{
			return PluginResult.Success;
		}

		/// <summary>
		/// Функция вызывается для инициализации плагина.
		/// Из <c>frameWork</c> можно получить доступ к дополнительным компонентам LLS:
		///	<para><c>IFrameWork.GetLog</c> - Доступ к синхронному журналу.</para>
		/// </summary>
		/// <param name="frameWork">интерфейс дополнительных компонентов системы.</param>
		/// <param name="components">компоненты переданные Н1 плагину в "фремворк".</param>
		/// <returns>Код ошибки. Плагин возвращает код ошибки "_PluginResult_".</returns>
		public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
		{
			_frameWork = frameWork;
			_logger = _frameWork.GetLog(GetType().Name);

			_webApiServiceClient = components.OfType<IWebApiServiceClient>().FirstOrDefault();

			// Config must already be loaded, because the queue sizes come from it. _requests stays
			// null until this point, which ProcessQueue and Send both check for.
			_requests = new RequestsList(Config.MaxPriorityQueueSize, Config.MaxNormalQueueSize);

			IKeyProvider keyProvider = null;

			foreach (IPlugIn component in components)
			{
				// Only a transport that is also a console plugin is used. If several components
				// match, the last one wins.
				if ((component is ITransport) && (component is IConsolePlugin))
				{
					_transport = component as ITransport;
				}
				if (component is IDevTypeRef)
				{
					_devTypeRef = component as IDevTypeRef;
				}
				if (component is IKeyProvider)
				{
					keyProvider = component as IKeyProvider;
				}
			}
			_fictiveObjectsProcessor.Init(_devTypeRef, _logger);

			_requestManager = new RequestManager.RequestManager(Config.ShowBroadcastKey, Config.UsePreestablishedClientForBroadcast, new Logger(null, _logger), _devTypeRef, keyProvider, _webApiServiceClient);
			_requestManager.MessageReceived += RequestManagerMessageReceived;
			_requestManager.PassportReceived += RequestManagerPassportReceived;
			_requestManager.StateChanged += RequestManagerStateChanged;
			_requestManager.AutoData += RequestManagerAutoDataReceived;
			_requestManager.Response += RequestManagerResponseReceived;
			_requestManager.Error += RequestManagerErrorReceived;
			_requestManager.NeedTranslate += RequestManagerNeedTranslate;
			_requestManager.OnDeviceSystemTitle += RequestManagerOnDeviceSystemTitle;
			_requestManager.OnDeviceInfo += RequestManagerOnDeviceInfo;

			try
			{
				// If initialization fails, the error text goes to the framework output. The event
				// handlers remain subscribed.
				_requestManager.Initialize();
			}
			catch (InvalidOperationException e)
			{
				frameWork.TextOut(GetType().Name, e.Message);
				return PluginResult.Error;
			}

			return PluginResult.Success;
		}

		/// <summary>
		/// Функция вызывается после окончания инициализации всех плагинов.
		/// </summary>
		/// <returns>Код ошибки. Плагин возвращает код ошибки <c>_PluginResult_</c>.</returns>
		public PluginResult StartupComplete()
		{
			return PluginResult.Success;
		}

		/// <summary>
		/// Начало процесса закрытия.  Эту функцию следует использовать для отправки событий, которые нуждаются в синхронной обработке.
		/// </summary>
		/// <remarks>Все ожидающие асинхронные транзакции должны быть закрыты.  Процедура закрытия должна уложиться в 4 секунды. Если плагин не может за это время завершить закрытие - клиент прервет плагин.</remarks>
		public void BeginShutdown()
		{
			if (_requestManager != null)
			{
				// Keeps stopping until the state is Disconnected. Clearing _reconnect under the
				// lock on each pass prevents SetState from queuing a new connection. The handlers
				// are unsubscribed only afterwards, because the Disconnected state arrives through
				// StateChanged.
				while (true)
				{
					lock (_lock)
					{
						if (_state == RequestManager.ConnectionState.Disconnected)
							break;
						_reconnect = false;
					}
					_requestManager.Stop();
					System.Threading.Thread.Sleep(100);
				}

				_requestManager.MessageReceived -= RequestManagerMessageReceived;
				_requestManager.PassportReceived -= RequestManagerPassportReceived;
				_requestManager.StateChanged -= RequestManagerStateChanged;
				_requestManager.AutoData -= RequestManagerAutoDataReceived;
				_requestManager.Response -= RequestManagerResponseReceived;
				_requestManager.Error -= RequestManagerErrorReceived;
				_requestManager.NeedTranslate -= RequestManagerNeedTranslate;
			}
		}



		/// <summary>
		/// Префикс к коммандной строке.
		/// </summary>
		public string CommandPrefix
		{
			get
			{
				return PREFIX;
			}
		}

		/// <summary>
		/// Префикс КС
		/// </summary>
		private const string PREFIX = "RM";

		/// <summary>
		/// Выполнение коммандной строки.
		/// </summary>
		/// <param name="command">Команда.</param>
		/// <param name="commandArgs">Аргументы команды.</param>
		/// <param name="verifyOnly">Режим проверки.</param>
		/// <returns>true - если аргументы верны.</returns>
		public bool RunCommand(string command, string[] commandArgs, bool verifyOnly)
		{
			// Command names are matched case-sensitively. An unknown name prints the help and
			// fails verification.
			switch (command)
			{
				case "help":
				case "h":
				case "?":
					if (!verifyOnly)
						ShowHelp();
					return true;
				case "Cli":
					return SelectClientId(command, commandArgs, verifyOnly);
				case "AAType":
					return SelectAAType(command, commandArgs, verifyOnly);
				case "AL":
					return SelectAL(command, commandArgs, verifyOnly);
				case "SP":
					return SelectSP(command, commandArgs, verifyOnly);
				case "BTSizeAuto":
					return SelectBTSizeAuto(command, commandArgs, verifyOnly);
				case "BTSizeDef":
					return SelectBTSizeDef(command, commandArgs, verifyOnly);
				case "Pwd":
					return SelectPwd(command, commandArgs, verifyOnly);
				case "GUK":
					return SelectGUK(command, commandArgs, verifyOnly);
				case "GBK":
					return SelectGBK(command, commandArgs, verifyOnly);
				case "AK":
					return SelectAK(command, commandArgs, verifyOnly);
				case "Connect":
					return CommandConnect(command, commandArgs, verifyOnly, false);
				case "ConnectR":
					return CommandConnect(command, commandArgs, verifyOnly, true);
				case "Disconnect":
					return CommandDisconnect(command, commandArgs, verifyOnly);
				default:
					ConsoleError(null, "Unkown command <{0}>", command);
					ShowHelp();
					return false;
			}

		}

		/// <summary>
		/// Выбрать Client-ID
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectClientId(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			byte cli;
			if (!byte.TryParse(commandArgs[0], out cli))
			{
				ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_clientId = cli;
				}
			}

			return true;
		}

		/// <summary>
		/// Выбрать тип АА
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectAAType(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			AssosiationSupportType aaType;
			try
			{
				aaType = (AssosiationSupportType)Enum.Parse(typeof(AssosiationSupportType), commandArgs[0]);
			}
			catch (Exception e)
			{
				ConsoleError(e, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_applicationAssociationSupport = aaType;
				}
			}
			return true;
		}

		/// <summary>
		/// Выбрать уровень АА
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectAL(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			AuthenticationLevel al;
			try
			{
				al = (AuthenticationLevel)Enum.Parse(typeof(AuthenticationLevel), commandArgs[0]);
			}
			catch (Exception e)
			{
				ConsoleError(e, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_authenticationLevel = al;
				}
			}
			return true;
		}

		/// <summary>
		/// Выбрать политику безопасности
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectSP(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			SecurityPolicy sp;
			try
			{
				sp = (SecurityPolicy)Enum.Parse(typeof(SecurityPolicy), commandArgs[0]);
			}
			catch (Exception e)
			{
				ConsoleError(e, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_securityPolicy = sp;
				}
			}
			return true;
		}

		/// <summary>
		/// Выбрать полученный размер блока
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectBTSizeAuto(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			bool val;
			if (!bool.TryParse(commandArgs[0], out val))
			{
				ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_useMaxBlockSizeFromAa = val;
				}
			}

			return true;
		}

		/// <summary>
		/// Выбрать размер блока по-умолчанию, если не используется полученный размер блока
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectBTSizeDef(string command, string[] commandArgs, bool verifyOnly)
		{
			if (commandArgs.Length != 1)
			{
				ConsoleError(null, "Invalid arguments for command <{0}>", command);
				return false;
			}
			int val;
			if (!int.TryParse(commandArgs[0], out val))
			{
				ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
				return false;
			}
			if (!verifyOnly)
			{
				lock (_lock)
				{
					_defaultBlockTransferMaxSize = val;
				}
			}

			return true;
		}

		/// <summary>
		/// Установить пароль для LLS
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectPwd(string command, string[] commandArgs, bool verifyOnly)
		{
			// Pwd always passes verification. No arguments clears the password, and one argument
			// stores it. With more than one, the password is cleared and all the arguments go to
			// CcService.Lls instead.
			if (!verifyOnly)
			{
				lock (_lock)
				{
					switch (commandArgs.Length)
					{
						case 0:
							_securityPassword = null;
							CcService.Lls(null);
							break;
						case 1:
							_securityPassword = commandArgs[0];
							CcService.Lls(null);
							break;
						default:
							_securityPassword = null;
							CcService.Lls(commandArgs);
							break;
					}

				}
			}

			return true;
		}

		/// <summary>
		/// Установить GlobalUnicastKey
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectGUK(string command, string[] commandArgs, bool verifyOnly)
		{
			byte[] bytes;
			switch (commandArgs.Length)
			{
				case 0:
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_globalUnicastKey = null;
						}
					}
					return true;
				case 1:
					bytes = StringToKey(commandArgs[0]);
					if (bytes == null)
					{
						ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
						return false;
					}
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_globalUnicastKey = bytes;
						}
					}
					return true;
				default:
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
			}
		}

		/// <summary>
		/// Установить GlobalBroadcastKey
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectGBK(string command, string[] commandArgs, bool verifyOnly)
		{
			// When ShowBroadcastKey is off, GBK is rejected even in verify mode.
			if (!Config.ShowBroadcastKey)
			{
				ConsoleError(null, "{0} supported only if ShowBroadcastKey configured", command);
				return false;
			}
			byte[] bytes;
			switch (commandArgs.Length)
			{
				case 0:
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_globalBroadcastKey = null;
						}
					}
					return true;
				case 1:
					bytes = StringToKey(commandArgs[0]);
					if (bytes == null)
					{
						ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
						return false;
					}
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_globalBroadcastKey = bytes;
						}
					}
					return true;
				default:
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
			}
		}

		/// <summary>
		/// Установить AuthenticationKey
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool SelectAK(string command, string[] commandArgs, bool verifyOnly)
		{
			byte[] bytes;
			switch (commandArgs.Length)
			{
				case 0:
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_authenticationKey = null;
						}
					}
					return true;
				case 1:
					bytes = StringToKey(commandArgs[0]);
					if (bytes == null)
					{
						ConsoleError(null, "Invalid {0} value <{1}>", command, commandArgs[0]);
						return false;
					}
					if (!verifyOnly)
					{
						lock (_lock)
						{
							_authenticationKey = bytes;
						}
					}
					return true;
				default:
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
			}
		}

		/// <summary>
		/// Выполнить подключение / переподключение (connectWithReconnect = true).
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <param name="withReconnect"></param>
		/// <returns></returns>
		private bool CommandConnect(string command, string[] commandArgs, bool verifyOnly, bool withReconnect)
		{
			int sec = 30;
			switch (commandArgs.Length)
			{
				case 0:
					break;
				case 1:
					// The timeout must be a positive whole number of seconds. Omitting it gives
					// 30.
					if ((!int.TryParse(commandArgs[0], out sec)) || (sec <= 0))
					{
						ConsoleError(null, "Invalid timeout <{0}>", commandArgs[0]);
						return false;
					}
					break;
				default:
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
			}
			if (!verifyOnly)
			{
				bool result = Connect(TimeSpan.FromSeconds(sec), withReconnect);
				if (!result)
				{
					ConsoleError(null, "Connect error");
				}
				return result;
			}
			return true;
		}

		/// <summary>
		/// Выполнить отключение.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandArgs"></param>
		/// <param name="verifyOnly"></param>
		/// <returns></returns>
		private bool CommandDisconnect(string command, string[] commandArgs, bool verifyOnly)
		{
			int sec = 30;
			switch (commandArgs.Length)
			{
				case 0:
					break;
				case 1:
					if ((!int.TryParse(commandArgs[0], out sec)) || (sec <= 0))
					{
						ConsoleError(null, "Invalid timeout <{0}>", commandArgs[0]);
						return false;
					}
					break;
				default:
					ConsoleError(null, "Invalid arguments for command <{0}>", command);
					return false;
			}
			if (!verifyOnly)
			{
				bool result = Disconnect(TimeSpan.FromSeconds(sec));
				if (!result)
				{
					ConsoleError(null, "Disconnect error");
				}
				return result;
			}
			return true;
		}

		/// <summary>
		/// Показать справку.
		/// </summary>
		private void ShowHelp()
		{
			Console.WriteLine("-{0}:h - help", PREFIX);
			Console.WriteLine("-{0}:Cli Value - select client ID (default: 1)", PREFIX);
			Console.WriteLine("-{0}:AAType Value - select AssosiationSupportType (default: Enabled; available: {1})", PREFIX, String.Join(", ", Enum.GetNames(typeof(AssosiationSupportType)).ToArray()));
			Console.WriteLine("-{0}:AL Value - select AuthenticationLevel (default: Low; available: {1})", PREFIX, String.Join(", ", Enum.GetNames(typeof(AuthenticationLevel)).ToArray()));
			Console.WriteLine("-{0}:SP Value - select SecurityPolicy (default: NotImposed; available: {1})", PREFIX, String.Join(", ", Enum.GetNames(typeof(SecurityPolicy)).ToArray()));
			Console.WriteLine("-{0}:BTSizeAuto Value - select UseMaxBlockSizeFromAA (default: true)", PREFIX);
			Console.WriteLine("-{0}:BTSizeDef Value - select DefaultBlockTransferMaxSize (default: 2000)", PREFIX);
			Console.WriteLine("-{0}:Pwd [Value1 Value2 ... ValueN] - select SecurityPassword (default: null)", PREFIX);
			Console.WriteLine("-{0}:GUK [Value] - select GlobalUnicastKey (default: null)", PREFIX);
			Console.WriteLine("-{0}:GBK [Value] - select GlobalBroadcastKey (default: null)", PREFIX);
			Console.WriteLine("-{0}:AK [Value] - select AuthenticationKey (default: null)", PREFIX);
			Console.WriteLine("-{0}:Connect [TimeouSec] - connect (default timeout: 30)", PREFIX);
			Console.WriteLine("-{0}:ConnectR [TimeouSec] - connect & reconnect (default timeout: 30)", PREFIX);
			Console.WriteLine("-{0}:Disconnect [TimeouSec] - disconnect (default timeout: 30)", PREFIX);
		}

		/// <summary>
		/// Получить состояние соединения.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				lock (_lock)
				{
					// Connecting also counts as connected here.
					return (_state == RequestManager.ConnectionState.Connected) || (_state == RequestManager.ConnectionState.Connecting);
				}
			}
		}

		/// <summary>
		/// Получить тип устройства.
		/// </summary>
		public DevType DeviceType { get; private set; }

		/// <summary>
		/// Получить идентификатор устройства.
		/// </summary>
		public string DeviceIdentification { get; private set; }

		/// <summary>
		/// Получить состояние устройства.
		/// </summary>
		public Dictionary<string, object> DeviceInfo
		{
			get
			{
				lock (_lock)
				{
					// Returns a copy taken under the lock, so callers can neither change nor race
					// with the stored dictionary.
					return new Dictionary<string, object>(_deviceInfo);
				}
			}
		}

		/// <summary>
		/// Событие при изменении соединения.
		/// </summary>
		public event EventHandler<StateChangedEventArgs> StateChanged;

		/// <summary>
		/// Событие при получении типа.
		/// </summary>
		public event EventHandler<OnDevTypeEventArgs> DevType;

		/// <summary>
		/// Событие при получении автоматических данных.
		/// </summary>
		public event EventHandler<OnAutoDataEventArgs> AutoData;

		/// <summary>
		/// Событие при получении system-title.
		/// </summary>
		public event EventHandler<OnDeviceIdEventArgs> DeviceId;

		/// <summary>
		/// Отправка запроса устройству.
		/// </summary>
		/// <param name="data">Данные запроса.</param>
		/// <param name="priority">true - высокоприоритетный запрос.</param>
		/// <param name="client">Клиент.</param>
		/// <returns>Идентификатор запроса.</returns>
		public ulong Send(CosemApdu data, bool priority, IDeviceRequestManagerCli client)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (client == null)
				throw new ArgumentNullException("client");

			return Send(data.Encode(), priority, client);
		}

		/// <summary>
		/// Отправка запроса устройству.
		/// </summary>
		/// <param name="data">Данные запроса.</param>
		/// <param name="priority">true - высокоприоритетный запрос.</param>
		/// <param name="isBroadcast"></param>
		/// <param name="client">Клиент.</param>
		/// <returns>Идентификатор запроса.</returns>
		public ulong Send(CosemApdu data, bool priority, bool isBroadcast, IDeviceRequestManagerCli client)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (client == null)
				throw new ArgumentNullException("client");

			return Send(data.Encode(), priority, isBroadcast, client);
		}

		/// <summary>
		/// Отправка запроса устройству.
		/// </summary>
		/// <param name="data">Данные запроса.</param>
		/// <param name="priority">true - высокоприоритетный запрос.</param>
		/// <param name="client">Клиент.</param>
		/// <returns>Идентификатор запроса.</returns>
		public ulong Send(byte[] data, bool priority, IDeviceRequestManagerCli client)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (client == null)
				throw new ArgumentNullException("client");

			// Works on a copy so that the caller's buffer is left unchanged. The bit is set only
			// when there are at least three bytes; a shorter request is passed on as is.
			byte[] reqdata = new byte[data.Length];
			data.CopyTo(reqdata, 0);
			if (reqdata.Length >= 3)
				reqdata[2] |= 0x40;
			// Requests through this overload are never broadcast.
			return Send(reqdata, priority, false, client);
		}

		/// <summary>
		/// Отправка широковещательного запроса устройству.
		/// </summary>
		/// <param name="data">Данные запроса.</param>
		/// <param name="priority">true - высокоприоритетный запрос.</param>
		/// <param name="isBroadcast"></param>
		/// <param name="client">Клиент.</param>
		/// <returns>Идентификатор запроса.</returns>
		public ulong Send(byte[] data, bool priority, bool isBroadcast, IDeviceRequestManagerCli client)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (client == null)
				throw new ArgumentNullException("client");

			using (Message msg = new Message(0, MessageType.Send))
			{
				msg.AddComment(string.Format("Received from client {0} priority data {1}", priority ? "hi" : "normal", isBroadcast ? "for broadcast" : ""));
				msg.SelraNixData(data);
				_logger.Write(0, msg);
			}

			lock (_lock)
			{
				// 0 is returned to signal that the request was rejected: the manager is not
				// connected, Init has not run, or the APDU does not decode.
				if ((_state != RequestManager.ConnectionState.Connected) || (_requests == null))
					return 0;
				try
				{
					// The request is decoded here only to validate it. ProcessQueue relies on this
					// check and decodes the stored bytes again without handling errors.
					CosemApdu.Decode(new List<byte>(data));
				}
				catch (CosemException e)
				{
					_logger.WriteException(0, 0, e, "Send invalid apdu");
					return 0;
				}

				ulong result = _requests.Add(data, priority, isBroadcast, client);
				// Wakes the queue thread so that it does not have to wait for the 100 ms period.
				_queueChanged.Set();
				_logger.WriteInfo(0, 0, "RequestId = {0}", result);
				return result;
			}
		}

		/// <summary>
		/// Выполнение подключения.
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns>true - если команда выполнена.</returns>
		public bool Connect(TimeSpan timeout)
		{
			return Connect(timeout, false);
		}

		/// <summary>
		/// Выполнение подключения / переподключения (connectWithReconnect = true).
		/// </summary>
		/// <param name="timeout"></param>
		/// <param name="withReconnect"></param>
		/// <returns></returns>
		public bool Connect(TimeSpan timeout, bool withReconnect)
		{
			DateTime timeoutTime = DateTime.UtcNow + timeout;
			// With the default 30 s timeout this polls about 300 times, 100 ms apart.
			while (DateTime.UtcNow < timeoutTime)
			{
				if (_transport != null)
				{
					lock (_lock)
					{
						// _reconnect is cleared on every pass and set only once Connected is
						// reached, so a failed or timed-out Connect leaves reconnection off.
						_reconnect = false;
						switch (_state)
						{
							case RequestManager.ConnectionState.Connected:
								_reconnect = withReconnect;
								return true;
							case RequestManager.ConnectionState.Disconnected:
								// In the Connecting state nothing is done. The loop just waits for
								// the state event. If InternalConnect returns early, the state
								// stays Disconnected and it is tried again after 100 ms.
								InternalConnect();
								break;
						}
					}

				}
				//Отдаем возможность обработать событие подключения.
				System.Threading.Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>
		/// Выполнение отключения.
		/// </summary>
		/// <param name="timeout"></param>
		/// <returns>true - если команда выполнена.</returns>
		public bool Disconnect(TimeSpan timeout)
		{
			DateTime timeoutTime = DateTime.Now + timeout;
			while (DateTime.Now < timeoutTime)
			{

				if (_transport != null)
				{
					lock (_lock)
					{
						switch (_state)
						{
							case RequestManager.ConnectionState.Disconnected:
								return true;
							case RequestManager.ConnectionState.Connected:
							case RequestManager.ConnectionState.Connecting:
								// Stop is repeated every 100 ms until the state event reports
								// Disconnected. A connection that is still Connecting is stopped
								// as well.
								InternalDisconnect();
								break;
						}
					}
				}
				//Отдаем возможность обработать событие отключения.
				System.Threading.Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>
		/// Получить контекст приложения COSEM.
		/// </summary>
		/// <returns>Ответ на открытие ассоциации.</returns>
		public CosemOpenResponseApdu GetCosemApplicationContext()
		{
			return _requestManager != null ? _requestManager.GetCosemApplicationContext() : null;
		}

		/// <summary>
		/// Нить обработки очереди запросов
		/// </summary>
		private void QueueThread()
		{
			while (true)
			{
				// Waits at most 100 ms even without a signal, so timeouts are still found when no
				// request or response arrives.
				_queueChanged.WaitOne(_queueCheckPeriod);
				lock (_lock)
				{
					// Leaving the lock through continue is fine, because lock releases on any
					// exit. Before Init the state is Disconnected, so ProcessQueue never runs with
					// _requests still null.
					if (_state != RequestManager.ConnectionState.Connected)
						continue;
				}
				ProcessQueue();
			}
		}

		/// <summary>
		/// Обработка очереди запросов
		/// </summary>
		private void ProcessQueue()
		{
			if (_requests == null)
				return;
			try
			{
				Request req;
				do
				{
					// Handles at most one response per pass. The timed-out requests are drained
					// first, so a request past its deadline is answered with a timeout even if its
					// response arrives in the same pass.
					req = _requests.GetTimeout();
					if (req == null)
						break;
					_logger.WriteWarning(0, 0, "Send timeout to client");
					req.ResponseToClient(ResponseCode.TransportError, "Time is out");
					_queueChanged.Set();
				}
				while (req != null);
				req = _requests.GetResponse();
				if (req != null)
				{
					try
					{
						// An empty response is what RequestManagerResponseReceived stores when the
						// device returned null. A confirmed request then counts as timed out. An
						// unconfirmed one expects no reply, so it is reported as Success.
						if (req.RespData.Length == 0)
						{
							List<byte> fromSend = new List<byte>(req.ReqData);
							var cosemData = CosemApdu.Decode(fromSend);
							// A request that is not a CosemApduLn makes this cast throw. The catch
							// below only logs it, so that client gets no answer here.
							if (((CosemApduLn)cosemData).InvokeIdAndPriority.IsConfirmed)
							{
								_logger.WriteWarning(0, 0, "Send timeout to client");
								req.ResponseToClient(ResponseCode.TransportError, "Time is out");
								_queueChanged.Set();
								// Returning here skips sending the next queued request. The Set
								// above wakes the thread again at once, so the next pass sends it.
								return;
							}
							_logger.WriteInfo(0, 0, "Send unconfirmed response to client");
							req.ResponseToClient(ResponseCode.Success, "Unconfirmed response");
							_queueChanged.Set();
						}
						else
						{
							using (Message msg = new Message(0, MessageType.Send))
							{
								msg.AddComment(string.Format("Send to client {0} priority data", req.Priority ? "hi" : "normal"));
								msg.SelraNixData(req.RespData);

								_logger.Write(0, msg);
							}
							req.ResponseToClient(ResponseCode.Success, string.Empty);
							_queueChanged.Set();
						}
					}
					catch (Exception e)
					{
						_logger.WriteException(0, 0, e, "<{0}>.Receive() Exception", req.Client.GetType().FullName);
					}
				};
				req = _requests.GetRequest();
				if (req != null)
				{
					// Decoding cannot fail here because Send decodes every request before it is
					// enqueued.
					CosemApdu apdu = CosemApdu.Decode(req.ReqData); //Ошибок быть не должно, разбирали перед добавлением в очередь.
					// A broadcast request is sent with the third flag false and a normal one with
					// it true. The first flag is always false here.
					RequestParams requestParams = new RequestParams(false, req.IsBroadcast, !req.IsBroadcast);
					
					apdu = _fictiveObjectsProcessor.ProcessRequest(apdu, DeviceType);
					// The deadline is set before SendRequest so that a response event raised
					// during the send finds the deadline already in place. The transport timeout
					// is in seconds; for example, 10 gives now plus 10 s.
					_requests.UpdateTtd(DateTime.Now.AddSeconds(_transport.GetTimeout()));
					_requestManager.SendRequest(apdu, requestParams);
				}
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (ThreadInterruptedException)
			{
				throw;
			}
			catch (TransportException e)
			{
				_logger.WriteException(0, 0, e, "Tick");
			}
			catch (Exception e)
			{
				_logger.WriteException(0, 0, e, "Tick");
			}
		}

		#region Обработчики событий от менеджера запросов

		/// <summary>
		/// Сообщения менеджера запросов.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerMessageReceived(RequestManager.MessageEventArgs e)
		{
			ConsoleMessage(e.Message);
		}

		/// <summary>
		/// Получен тип устройства.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerPassportReceived(RequestManager.PassportEventArgs e)
		{
			if (e.DeviceType.Equals(Add.DevTypeRef.DevType.NullValue))
			{
				ConsoleMessage("Unknown device type");
			}
			else
			{
				ConsoleMessage(String.Format("Device type {0}", e.DeviceType));
			}
			_logger.WriteInfo(0, 0, "DeviceType {0}", e.DeviceType);
			// These are assigned on the types themselves, so they apply to every user of AXDR and
			// CosemDateTime in the process, not only to this device.
			AXDR.CodeDateTimeAsOctetString = true;
			CosemDateTime.UseCorrectDeviation = true;
			DeviceType = e.DeviceType;
			if (DevType != null)
				DevType(this, new OnDevTypeEventArgs(e.DeviceType));
		}

		/// <summary>
		/// Событие об изменении состояния соединения.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerStateChanged(RequestManager.ConnectionStateChangedEventArgs e)
		{
			SetState(e.State);
		}

		/// <summary>
		/// Получены автоматические данные.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerAutoDataReceived(Add.Security.Dlms.ClientApplicationLayer.ResponseArgs<int> e)
		{
			if (e.Response == null)
			{
				_logger.WriteWarning(0, 0, "Received empty autodata");
				return;
			}
			byte[] buf = e.Response.Encode();
			using (Message msg = new Message(0, MessageType.Receive))
			{
				msg.AddComment("Received AutoData");
				msg.SelraNixData(buf);
				_logger.Write(0, msg);
			}
			if (AutoData != null)
				AutoData(this, new OnAutoDataEventArgs(buf, false));
		}

		/// <summary>
		/// Получены данные в ответ на запрос.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerResponseReceived(Add.Security.Dlms.ClientApplicationLayer.ResponseArgs<int> e)
		{
			if (e.Response == null)
			{
				using (Message msg = new Message((ulong)System.Threading.Thread.CurrentThread.ManagedThreadId, MessageType.Error))
				{
					msg.AddComment("Received NULL");
					_logger.Write(0, msg);
				}
				// A null response is stored as an empty array. ProcessQueue turns it into a
				// timeout or an unconfirmed success, depending on the request.
				_requests.SetResponse(new byte[0]);
				_queueChanged.Set();
				return;
			}

			CosemApdu reqData = _requests.GetCurrentRequestApdu();
			// The response is passed through the fictive-object processor together with the
			// request currently in flight, matching the processing applied to that request before
			// it was sent.
			CosemApdu respData = _fictiveObjectsProcessor.ProcessResponse(reqData, e.Response, DeviceType);
			byte[] respBytes = respData.Encode();
			using (Message msg = new Message(0, MessageType.Receive))
			{
				msg.AddComment("Received response");
				msg.SelraNixData(respBytes);
				_logger.Write(0, msg);
			}
			_requests.SetResponse(respBytes);
			_queueChanged.Set();
		}

		/// <summary>
		/// Получена ошибка в ответ на запрос.
		/// </summary>
		/// <param name="e">Аргументы события.</param>
		private void RequestManagerErrorReceived(Add.Security.Dlms.ClientApplicationLayer.ErrorArgs<int> e)
		{
			using (Message msg = new Message(0, MessageType.Error))
			{
				msg.AddComment("Received error");
				_logger.Write(0, msg);
			}
			_requests.SetError();
			_queueChanged.Set();
		}

		/// <summary>
		/// Перевод текста.
		/// </summary>
		/// <param name="obj">Строка для перевода.</param>
		private void RequestManagerNeedTranslate(RequestManager.MessageEventArgs obj)
		{
			if (String.IsNullOrEmpty(obj.Message))
				return;
			// The translation key is the message with every character other than a letter or digit
			// replaced by an underscore. The original text is passed along as well.
			obj.Message = _frameWork.GetLngString(GetType().Name, "LogBoxMsg", StringToTranslateKey(obj.Message), obj.Message);
		}

		/// <summary>
		/// Получена информация об устройстве.
		/// </summary>
		/// <param name="deviceInfo">Информация об устройстве.</param>
		private void RequestManagerOnDeviceInfo(Dictionary<string, object> deviceInfo)
		{
			lock (_lock)
			{
				// Stores a copy, so later changes to the caller's dictionary do not reach
				// _deviceInfo. DisplayInfo is read from the argument outside the lock.
				_deviceInfo = new Dictionary<string, object>(deviceInfo);
			}
			object obj;
			if (!deviceInfo.TryGetValue("DisplayInfo", out obj))
				obj = string.Empty;

			_logger.WriteInfo(0, 0, "DeviceInfo received: {0}", obj);
		}

		/// <summary>
		/// Получен серийный номер устройства.
		/// </summary>
		/// <param name="systemTitle">System title устройства.</param>
		private void RequestManagerOnDeviceSystemTitle(SystemTitle systemTitle)
		{
			// The identification is the serial number from the system title, formatted with the
			// invariant culture so that it does not depend on the machine's locale.
			DeviceIdentification = systemTitle.GetSerialNumber().ToString(CultureInfo.InvariantCulture);
		}
		#endregion

		#region Внутренние вспомогательные методы

		/// <summary>
		/// Подключение к устройству.
		/// </summary>
		private void InternalConnect()
		{
			byte[] systemTitle = new byte[0];
			byte[] maxRecSize = new byte[8];
			byte[] authenticationValue = null;

			SecurityPolicy securityPolicy = _securityPolicy;

			// With EnabledWithSecurityPolicy2 each request-protected policy is replaced by its
			// response-protected counterpart. Any other policy passes through unchanged. The key
			// checks below use this mapped value, not _securityPolicy.
			if (_applicationAssociationSupport == AssosiationSupportType.EnabledWithSecurityPolicy2)
			{
				switch (_securityPolicy)
				{
					case SecurityPolicy.RequestConfidentialityProtected:
						securityPolicy = SecurityPolicy.ResponseConfidentialityProtected;
						break;
					case SecurityPolicy.RequestConfidentialityAndRequestAuthenticationProtected:
						securityPolicy = SecurityPolicy.ResponseConfidentialityAndResponseAuthenticationProtected;
						break;
					case SecurityPolicy.RequestConfidentialityAndRequestAuthenticationProtectedWithResponseAuthenticationVerification:
						securityPolicy = SecurityPolicy.ResponseConfidentialityAndResponseAuthenticationProtectedWithResponseAuthenticationVerification;
						break;
				}
			}

			// The client system title is sent only with these authentication levels or when a
			// policy is imposed. Otherwise it stays an empty array.
			if ((_authenticationLevel == AuthenticationLevel.Hls) ||
				(_authenticationLevel == AuthenticationLevel.High) ||
				(_authenticationLevel == AuthenticationLevel.Hls2) ||
				(_authenticationLevel == AuthenticationLevel.Hls3) ||
				(securityPolicy != SecurityPolicy.NotImposed))
			{
				systemTitle = RequestManager.SecurityContext.DEFAULT_SYSTEM_TITLE;
				// Key checks are skipped for EnabledWithoutCiphering. A missing key only stops the
				// connection when the mapped policy has one of the tested bits set, or when the
				// level is High.
				if (_applicationAssociationSupport != AssosiationSupportType.EnabledWithoutCiphering && _globalUnicastKey == null)
				{
					if (((int)securityPolicy & 0x4A) != 0 || ((int)securityPolicy & 0x25) != 0 || _authenticationLevel == AuthenticationLevel.High)
					{
						// _reconnect is cleared so that SetState does not schedule another attempt
						// that would fail the same way. The state stays Disconnected, so Connect
						// keeps retrying until its timeout.
						_reconnect = false;
						ConsoleError(null, "Invalid GlobalUnicastKey");
						return;
					}
				}
				if (_applicationAssociationSupport != AssosiationSupportType.EnabledWithoutCiphering
					&& Config.ShowBroadcastKey
					&& _globalBroadcastKey == null)
				{
					if (((int)securityPolicy & 0x4A) != 0 || ((int)securityPolicy & 0x25) != 0 || _authenticationLevel == AuthenticationLevel.High)
					{
						_reconnect = false;
						ConsoleError(null, "Invalid GlobalBroadcastKey");
						return;
					}
				}
				if (_applicationAssociationSupport != AssosiationSupportType.EnabledWithoutCiphering
					&& _authenticationKey == null)
				{
					if (((int)securityPolicy & 0x25) != 0 || _authenticationLevel == AuthenticationLevel.High)
					{
						_reconnect = false;
						ConsoleError(null, "Invalid AuthenticationKey");
						return;
					}
				}
			}

			if ((_authenticationLevel == AuthenticationLevel.Hls) ||
				(_authenticationLevel == AuthenticationLevel.Hls3) ||
				(_authenticationLevel == AuthenticationLevel.Hls4))
			{
				// Hls, Hls3 and Hls4 each get 16 fresh random bytes per connection attempt.
				authenticationValue = new byte[16];
				new RNGCryptoServiceProvider().GetBytes(authenticationValue);
			}
			if ((_authenticationLevel == AuthenticationLevel.Hls2) || (_authenticationLevel == AuthenticationLevel.Hls3))
			{
				// Hls2 and Hls3 need both the certificate and the private key. Without either one,
				// the connection is not started.
				if ((_pubKeyWrpr == null) || (_privKeyWrpr == null))
				{
					_reconnect = false;
					ConsoleError(null, "Invalid PfxKeys");
					return;
				}

			}

			_logger.WriteInfo(0, 0, "Try connect");
			_logger.WriteInfo(0, 0, "    ApplicationAssociation - {0}", _applicationAssociationSupport);
			_logger.WriteInfo(0, 0, "    AuthenticationLevel - {0}", _authenticationLevel);
			_logger.WriteInfo(0, 0, "    SecurityPolicy - {0}", securityPolicy);
			_logger.WriteInfo(0, 0, "    ClientId - {0}", _clientId);
			_logger.WriteInfo(0, 0, "    useMaxBlockSizeFromAa = {0}", _useMaxBlockSizeFromAa);
			_logger.WriteInfo(0, 0, "    defaultBlockTransferMaxSize = {0}", _defaultBlockTransferMaxSize);

			// The caller must hold _lock, because the settings read here are written by the
			// console commands under that lock. Both Connect and the reconnect work item call this
			// method inside the lock.
			_requestManager.Start(_transport, //Транспорт
									_applicationAssociationSupport,//Поддерживаемые варианты установления ассоциации
									_authenticationLevel,//Способ аутентификации
									securityPolicy,//Политика конфиденциальности
									_clientId,//Client-ID
									systemTitle,//System Title клиента
									RequestManager.SecurityContext.DEFAULT_SYSTEM_TITLE,//System Title сервера (узнаётся из имени логического устройства при подключении)
									_globalUnicastKey,//Глобальный ключ для точек общего доступа
									authenticationValue,//Шифрованная контрольная информация
									Config.ShowBroadcastKey ? _globalBroadcastKey : new byte[0],//Глобальный ключ для широковещательных точек общего доступа
									_authenticationKey,//Ключ Аутентификации
									_securityPassword,//Пароль для LLS
									_useMaxBlockSizeFromAa,//Использование значения maxBlockSize из привязки
									_defaultBlockTransferMaxSize,//Размер блока, если не используется значение из привязки (по умолчанию 2000)
									_requestManager.IsKeyProviderPresent(),
									Config.MaxGbtWindowSize,
									Config.HowToSendLongData,
									_pubKeyWrpr,
									_privKeyWrpr
									);
		}

		/// <summary>
		/// Выполнить отключение.
		/// </summary>
		private void InternalDisconnect()
		{
			_reconnect = false;
			_logger.WriteInfo(0, 0, "Try disconnect");
			_requestManager.Stop();
		}

		/// <summary>
		/// Перевести строку, с ограничениями .net
		/// </summary>
		/// <param name="value">строка для перевода</param>
		/// <returns></returns>
		private string StringToTranslateKey(string value)
		{
			// For example, "Connect error!" becomes "Connect_error_". Callers must not pass null;
			// the only caller skips null and empty strings.
			char[] result = value.ToCharArray();
			for (int i = 0; i < result.Length; i++)
			{
				if (!char.IsLetterOrDigit(result[i]))
					result[i] = '_';
			}
			return new string(result);
		}

		/// <summary>
		/// Задать текущее состояние.
		/// </summary>
		/// <param name="state">Новое состояние.</param>
		private void SetState(RequestManager.ConnectionState state)
		{
			lock (_lock)
			{
				if (_state == state)
					return;
				_state = state;
				_logger.WriteInfo(0, 0, "State changed to {0}", _state);
				// Pending requests are dropped on every state change. Requests queued before a
				// disconnect are never sent after a reconnect.
				_requests.Clear();
				_queueChanged.Set();
				if (StateChanged != null)
					StateChanged(this, new StateChangedEventArgs(state == RequestManager.ConnectionState.Connected));

				// A reconnect is only scheduled when the last Connect used withReconnect and
				// nothing has cleared _reconnect since.
				if ((state == RequestManager.ConnectionState.Disconnected) && (_reconnect))
				{
					// The new attempt runs on a pool thread because this code runs inside the
					// request manager's state event under _lock. It waits 300 ms and then connects
					// while holding the lock.
					ThreadPool.QueueUserWorkItem(
						o =>
						{
							lock (_lock)
							{
								System.Threading.Thread.Sleep(300);
								InternalConnect();
							}
						});
				}
			}
		}

		/// <summary>
		/// Показать сообщение консоли
		/// </summary>
		/// <param name="txt">Сообщение</param>
		private void ConsoleMessage(string txt)
		{
			Console.WriteLine("{0:T}    {1}", DateTime.Now, txt);
		}

		/// <summary>
		/// Показать ошибку консоли
		/// </summary>
		/// <param name="ex">Исключение, если есть</param>
		/// <param name="format">Формат</param>
		/// <param name="args">Аргументы</param>
		private void ConsoleError(Exception ex, string format, params object[] args)
		{
			// Messages go both to the log and to the console. An exception, if given, is logged
			// with the text.
			string s = String.Format(format, args);
			if (ex == null)
				_logger.WriteError(0, 0, s);
			else
				_logger.WriteException(0, 0, ex, s);
			Console.WriteLine("ERROR:       {0}", s);
		}

		#endregion
	}
}
