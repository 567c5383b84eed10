/*
 * Holds the COM port and phone number settings for a CSD modem transport, with Category attributes
 * that group them for property display. The phone number setter checks each new value and throws
 * ArgumentOutOfRangeException on bad input, so the stored number keeps its previous value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Add.CsdModem;
using Add.Utilities;

namespace SoldeMex.Iec6205646Transport
{
  public class TransportConfigCsd : TransportConfigBase
  {
    int _comPort = 1;

    [Category("COM-port")]
    [TypeConverter(typeof (ComPortTypeConverter))]
    public int ComPort
    {
      get { return _comPort; }
      set { _comPort = value; }
    }

    public TransportConfigCsd()
    {      
    }


    string _phoneNumber = "111111";
    
    [Category("Phone number")]
    public string PhoneNumber
    {
      get { return _phoneNumber; }
      set
      {
        // A value containing "AT" is rejected before the per-character check, even if every
        // character in it is allowed.
        if (value.Contains("AT"))
          throw new ArgumentOutOfRangeException(string.Format("Invalid phone number {0}",value));
        // Any single character that is not in CsdModemBase.AllowedPhoneNumberCharacters rejects
        // the whole value.
        if (
          value.Any(
            ch => !CsdModemBase.AllowedPhoneNumberCharacters.Contains(ch)))
        {
          throw new ArgumentOutOfRangeException(string.Format("Invalid phone number {0}", value));
        }
        _phoneNumber = value;
      }
    }


  }
}
