using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Add.InterfacesEx;

namespace SoldeMex.Iec6205646Transport
{
  public class TransportConfigTcp : TransportConfigBase
  {
    int _port = 4060;

    [Category("Port")]
    public int Port
    {
      get { return _port; }
      set { _port = value; }
    }

    IPAddress _address = IPAddress.Parse("127.0.0.1");

    [Category("IP")]
    public string Address
    {
      get { return _address.ToString(); }
      // IPAddress.Parse accepts only literal addresses, so a host name throws and the previous
      // address stays.
      set { _address = IPAddress.Parse(value); }
    }

    IPAddress _localIpAddressValue = IPAddress.Parse("127.0.0.1");

    /// <summary>
    /// The local listener IP address
    /// Exists since a property of type "IPAddress" "localhost" cannot be parsed
    /// </summary>
    [Category("Listener")]
    public string ListenerIpAddress
    {
      // This getter needs ListenerIpAddressValue to be non-null, which its own setter does not
      // enforce.
      get { return ListenerIpAddressValue.ToString(); }
      set { ListenerIpAddressValue = IPAddress.Parse(value); }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IPAddress ListenerIpAddressValue
    {
      get { return _localIpAddressValue; }
      set { _localIpAddressValue = value; }
    }

    /// <summary>
    /// There is no initializer, so the port is 0 until it is set.
    /// </summary>
    [Category("Listener")]
    public int ListenerPort { get; set; }

    /// <summary>
    /// Mode, if the client or server are expected to connect
    /// </summary>
    public TransportMode Mode
    {
      get { return _mode; }
      set { _mode = value; }
    }
  }
}
