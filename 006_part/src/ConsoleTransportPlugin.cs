/*
 * Wraps a set of transport plug-ins behind one transport: Init collects every component that
 * implements ITransport under its name and picks a default, and all ITransport calls and events
 * pass through to that selected instance. Console commands with prefix T choose another transport
 * by name or set writable properties of its Config object through reflection and type converters.
 * RunCommand can run in a verify pass that checks arguments without changing anything, and there a
 * transport selection only changes which property names are accepted. Switching transport unhooks
 * events from the old one before hooking the new.
 */
using System.ComponentModel;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using Add.PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SoldeMex.ConsoleTransport
{
    [PlugIn("Console Transport Selector", "Console")]
    public class ConsoleTransportPlugin : MarshalByRefObject, IPlugIn, IConsolePlugin, ITransportEx, ITransport, ITransportEx2, IMultiClientTransport
        {
        /// <summary>
        /// Preferred at Init when a found transport reports exactly this name; otherwise the first
        /// one in the map is used.
        /// </summary>
        const string DEFAULT_TRANSPORT_NAME = "IEC 62056-46";
        [Config]
        public PluginConfig PlgConfig;
        /// <summary>
        /// Client id kept locally when the selected transport does not implement
        /// IMultiClientTransport; it starts at 16 until set.
        /// </summary>
        private int _clientId = 16;
        private ILog _logger;
        private IFrameWork _frameWork;
        private ITransport _selectedTransport;
        /// <summary>
        /// Writable property names of the selected transport's Config, used as console command
        /// names; rebuilt whenever the selection changes.
        /// </summary>
        private Dictionary<string, PropertyInfo> _selectedTransportConfigs = new Dictionary<string, PropertyInfo>();
        /// <summary>
        /// Null until a verify-pass N command; from then on, verify-pass lookups use it instead of
        /// _selectedTransportConfigs.
        /// </summary>
        private Dictionary<string, PropertyInfo> _verifyTransportConfigs; // of the transport -T:N names in the check pass
        /// <summary>
        /// Keyed by transport Name with the dictionary's default, case-sensitive comparer, so N
        /// must match the name exactly.
        /// </summary>
        private Dictionary<string, ITransport> _nameToTransport = new Dictionary<string, ITransport>();

        public event EventHandler<OnConnectedEventArgs> Connected;
        public event EventHandler<OnDisconnectedEventArgs> Disconnected;
        public event EventHandler<OnReceivedEventArgs> Received;
        public event EventHandler<OnErrorEventArgs> Error;
        public event EventHandler<OnMessageEventArgs> Message;
        public event EventHandler<EventArgs> ConfigChanged;
        public event EventHandler<OnMessageEventArgs> DeviceId;

        #region ITransport
        public string Name
        {
            // Empty when no transport is selected, for example after Init found none.
            get { return _selectedTransport != null ? _selectedTransport.Name : String.Empty; }
        }

        /// <summary>
        /// Hands out the selected transport's own config object, the same object SetTransportConfig
        /// writes to.
        /// </summary>
        object ITransport.Config
        {
            get { return _selectedTransport.Config; }
            set { _selectedTransport.Config = value; }
        }

        public ulong? DeviceSerialFilter
        {
            get
            {
                return _selectedTransport.DeviceSerialFilter;
            }
        }

        public void BeginConnect(TransportFlags flags)
        {
            _selectedTransport.BeginConnect(flags);
        }

        public void BeginDisconnect()
        {
            _selectedTransport.BeginDisconnect();
        }

        public void Send(byte[] data, bool priority)
        {
            _selectedTransport.Send(data, priority);
        }

        public int GetTimeout()
        {
            return _selectedTransport.GetTimeout();
        }
        #endregion

        #region ITransportEx
        public void Send(byte[] data, bool priority, bool isBroadcast, bool isConfirmed)
        {
            // Transports without ITransportEx get the plain Send, so isBroadcast and isConfirmed
            // are dropped.
            var _transportExted = _selectedTransport as ITransportEx;
            if (_transportExted != null)
                _transportExted.Send(data, priority, isBroadcast, isConfirmed);
            else
                _selectedTransport.Send(data, priority);
        }
        #endregion

        #region ITransportEx2
        public void BeginConnect(TransportFlags flags, System.Threading.WaitHandle stopEvent)
        {
            // Transports without ITransportEx2 get the plain BeginConnect, so stopEvent is not
            // passed on.
            var _transportExted = _selectedTransport as ITransportEx2;
            if (_transportExted != null)
                _transportExted.BeginConnect(flags, stopEvent);
            else
                _selectedTransport.BeginConnect(flags);
        }
        #endregion

        #region IMultiClientTransport

        public int ClientId
        {
            get
            {
                // Reads the transport's id when it supports multiple clients, otherwise the local
                // fallback value.
                if (_selectedTransport is IMultiClientTransport)
                    return (_selectedTransport as IMultiClientTransport).ClientId;
                return _clientId;
            }
            set
            {
                var _miltiClientTransport = _selectedTransport as IMultiClientTransport;
                if (_miltiClientTransport != null)
                {
                    // Logs and writes only when the value differs, so setting the same id again is
                    // silent.
                    if (_miltiClientTransport.ClientId != value)
                    {
                        _logger.WriteInfo(0, 0, "Transport Client change from {0} to {1}", _miltiClientTransport.ClientId, value);
                        _miltiClientTransport.ClientId = value;
                    }
                }
                else
                {
                    // With the flag off, the id is only stored locally and the transport never
                    // sees it.
                    if (PlgConfig.ExceptionIfMulticlientNotSupported)
                        throw new NotSupportedException(string.Format("IMultiClientTransport not supported by {0}", _selectedTransport.Name));
                    else
                        _clientId = value;
                }
            }
        }


        #endregion

        #region IPlugIn
        public PluginResult ConfigComplete()
        {
            return PluginResult.OK;
        }

        /// <summary>
        /// Registers each component that is an ITransport by name, chooses the default or the first
        /// one found, then builds its command map and forwards its events.
        /// </summary>
        public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
        {
            _frameWork = frameWork;
            _logger = _frameWork.GetLog(GetType().Name);
            foreach (var _component in components)
            {
                if (_component is ITransport)
                {
                    var _transport = _component as ITransport;
                    // Components with a null or empty Name are skipped and cannot be chosen with
                    // N; a second component with an already used name makes Dictionary.Add throw.
                    if (!String.IsNullOrEmpty(_transport.Name))
                    {
                        _logger.WriteInfo(0, 0, "Found transport <{0}>", _transport.Name);
                        _nameToTransport.Add(_transport.Name, _transport);
                    }
                }
            }
            // Example: transports named A and the default name give the default; only A gives A.
            if (!_nameToTransport.TryGetValue(DEFAULT_TRANSPORT_NAME,out _selectedTransport))
            {
                _selectedTransport = _nameToTransport.Values.FirstOrDefault();
            }

            // Error result when no component is a named transport, so no config map or event hooks
            // are set up.
            if (_selectedTransport == null)
            {
                _logger.WriteError(0, 0, "No transport found");
                return PluginResult.Error;
            }
            else
            {
                _logger.WriteInfo(0,0,"Selected transport <{0}>",_selectedTransport.Name);
                // The config map and event hooks are built only after a transport is chosen, since
                // both read _selectedTransport.
                _selectedTransportConfigs = GetTransportConfigs();
                SubscribeTransportEvents();
                return PluginResult.OK;
            }
        }
        public PluginResult StartupComplete()
        {
            return PluginResult.OK;
        }

        public void BeginShutdown()
        {
        }


        #endregion IPlugIn

        #region IConsolePlugin
        const string PREFIX = "T";
        /// <summary>
        /// Commands for this plug-in are written -T:command on the console, as ShowHelp prints.
        /// </summary>
        public string CommandPrefix
        {
            get { return PREFIX; }
        }

        /// <summary>
        /// Returns true when the command is accepted and false after printing and logging the
        /// problem; in a verify pass, help prints nothing and N and config commands only check
        /// their arguments.
        /// </summary>
        public bool RunCommand(string command, string[] commandArgs, bool verifyOnly)
        {
            PropertyInfo propertyInfo;
            switch (command)
            {
                case "help":
                case "h":
                case "?":
                    if (!verifyOnly)
                        ShowHelp();
                    return true;
                case "N":
                    return SelectTransport(commandArgs, verifyOnly);
                default:
                    // Any other command must be a writable property name: in a verify pass after
                    // an N, the names of the transport picked there apply, otherwise those of the
                    // selected one. Example: after verify-pass -T:N B, a property of B is accepted
                    // while A is still selected.
                    if (!(verifyOnly && _verifyTransportConfigs != null ? _verifyTransportConfigs : _selectedTransportConfigs).TryGetValue(command, out propertyInfo))
                    {
                        Console.WriteLine("Unkown command {0}", command);
                        _logger.WriteError(0, 0, "Unkown command {0}", command);
                        ShowHelp();
                        return false;
                    } 
                    break;
            }
            // Reached only when the lookup found a property, so propertyInfo is assigned here.
            return SetTransportConfig(command, commandArgs, verifyOnly, propertyInfo);
        }

        /// <summary>
        /// Always lists the selected transport's property names, not those of a transport picked in
        /// a verify pass.
        /// </summary>
        private void ShowHelp()
        {
            Console.WriteLine("-{0}:h - help on selected transport",PREFIX);
            Console.WriteLine("-{0}:N TransportName - select transport",PREFIX);
            Console.WriteLine("For transport <{0}>",_selectedTransport.Name);
            foreach (var _key in _selectedTransportConfigs.Keys)
            {
                Console.WriteLine("    -{0}:{1} Value - configure transport",PREFIX,_key);
            }
        }

        private bool SelectTransport(string[] commandArgs, bool verifyOnly)
        {
            // N needs exactly one argument, the transport name.
            if (commandArgs.Length != 1)
            {
                Console.WriteLine("Invalid arguments for command <N>. Expected one argument.");
                _logger.WriteError(0, 0, "Invalid arguments for command <N>. Expected one argument.");
                return false;
            }
            else
            {
                ITransport _transport;
                if (!_nameToTransport.TryGetValue(commandArgs[0],out _transport))
                {
                    Console.WriteLine("Transport <{0}> Not found. Available transport names:",commandArgs[0]);
                    foreach (var _name in _nameToTransport.Keys)
                    {
                        Console.WriteLine("    {0}",_name);
                    }
                    _logger.WriteError(0, 0, "Transport <{0}> Not found.", commandArgs[0]);
                    return false;
                }

                // The real pass unhooks the old transport first, because afterwards the field no
                // longer refers to it and its events would keep being forwarded; the verify pass
                // only records the named transport's property names.
                if (!verifyOnly)
                {
                    ClearTransportEvents();
                    _selectedTransport = _transport;
                    _selectedTransportConfigs = GetTransportConfigs();
                    SubscribeTransportEvents();
                }
                else
                    _verifyTransportConfigs = GetTransportConfigs(_transport);
            }
            return true;
        }

        private bool SetTransportConfig(string command, string[] commandArgs, bool verifyOnly, PropertyInfo propertyInfo)
        {
            try
            {
                Object _value = null;
                switch(commandArgs.Length)
                {
                    case 0:
                        // No argument is accepted only for a nullable or by-reference property
                        // type, in which case null is written.
                        if (!propertyInfo.PropertyType.IsByRef && Nullable.GetUnderlyingType(propertyInfo.PropertyType) == null)
                        {
                            Console.WriteLine("Missing arguments for command <{0}>", command);
                            _logger.WriteError(0, 0, "Missing arguments for command <{0}>", command);
                            return false;
                        }
                        else
                            break;
                    case 1:
                        // The type's converter parses the text, e.g. "5" becomes 5 for an int
                        // property; text it cannot parse throws and is reported by the catch
                        // below.
                        _value = TypeDescriptor.GetConverter(propertyInfo.PropertyType).ConvertFrom(commandArgs[0]);
                        break;
                    default:
                        Console.WriteLine("Invalid arguments for command <{0}>. Expected one argument.",command);
                        _logger.WriteError(0, 0, "Invalid arguments for command <{0}>. Expected one argument.", command);
                        return false;
                }
                // Conversion runs in both passes so a verify pass catches bad values, but only the
                // real pass writes to the selected transport's Config.
                if (!verifyOnly)
                    propertyInfo.SetValue(_selectedTransport.Config, _value);
            }
            catch(Exception e)
            {
                // Conversion or setter failures are printed with their message, logged, and turned
                // into a false result.
                Console.WriteLine("Invalid argument for command <{0}>. {1}", command,e.Message);
                _logger.WriteException(0, 0, e, "Invalid argument for command <{0}>", command);
                return false;
            }
            return true;
        }
        #endregion IConsolePlugin

        /// <summary>
        /// Maps each public writable property name of the Config's runtime type to its
        /// PropertyInfo, reading the selected transport when no argument is given; a null Config
        /// gives an empty map, so that transport has no config commands.
        /// </summary>
        private Dictionary<string,PropertyInfo> GetTransportConfigs(ITransport transport = null)
        {
            var _config = (transport ?? _selectedTransport).Config;
            if(_config == null)
            {
                return new Dictionary<string, PropertyInfo>();
            }
            else
            {
                return _config.GetType().GetProperties()
                    .Where(x => x.CanWrite)
                    .ToDictionary(x=>x.Name,x=>x);
            }
        }

        /// <summary>
        /// Must run while _selectedTransport still refers to the old transport; it removes exactly
        /// the handlers SubscribeTransportEvents adds.
        /// </summary>
        private void ClearTransportEvents()
        {
            _selectedTransport.Connected -= _selectedTransport_Connected;
            _selectedTransport.Disconnected -= _selectedTransport_Disconnected;
            _selectedTransport.Received -= _selectedTransport_Received;
            _selectedTransport.Error -= _selectedTransport_Error;
            _selectedTransport.Message -= _selectedTransport_Message;
            _selectedTransport.ConfigChanged -= _selectedTransport_ConfigChanged;
            _selectedTransport.DeviceId -= _selectedTransport_DeviceId;
        }

        private void SubscribeTransportEvents()
        {
            _selectedTransport.Connected += _selectedTransport_Connected;
            _selectedTransport.Disconnected += _selectedTransport_Disconnected;
            _selectedTransport.Received += _selectedTransport_Received;
            _selectedTransport.Error += _selectedTransport_Error;
            _selectedTransport.Message += _selectedTransport_Message;
            _selectedTransport.ConfigChanged += _selectedTransport_ConfigChanged;
            _selectedTransport.DeviceId += _selectedTransport_DeviceId;
        }

        /// <summary>
        /// Each forwarding handler re-raises its event with the inner transport's sender and
        /// arguments, and does nothing when no one has subscribed here.
        /// </summary>
        private void _selectedTransport_Connected(object sender, OnConnectedEventArgs e)
        {
            if (Connected != null)
                Connected(sender, e);
        }

        private void _selectedTransport_Disconnected(object sender, OnDisconnectedEventArgs e)
        {
            if (Disconnected != null)
                Disconnected(sender, e);
        }

        private void _selectedTransport_Received(object sender, OnReceivedEventArgs e)
        {
            if (Received != null)
                Received(sender, e);
        }

        private void _selectedTransport_Error(object sender, OnErrorEventArgs e)
        {
            if (Error != null)
                Error(sender, e);
        }

        private void _selectedTransport_Message(object sender, OnMessageEventArgs e)
        {
            if (Message != null)
                Message(sender, e);
        }

        private void _selectedTransport_ConfigChanged(object sender, EventArgs e)
        {
            if (ConfigChanged != null)
                ConfigChanged(sender, e);
        }

        private void _selectedTransport_DeviceId(object sender, OnMessageEventArgs e)
        {
            if (DeviceId != null)
                DeviceId(sender, e);
        }
    }
}
