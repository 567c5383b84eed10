/*
 * Holds the HDLC addressing settings of a meter connection and turns them into address bytes. The
 * three address setters clamp their input. On a real change they raise PropertyChanged for
 * DeviceAddress, because that read-only hex string is derived from all three. MakeDeviceAddress
 * packs the logical and physical addresses into one, two or four 7-bit bytes, depending on
 * PhysicalDeviceAddressLength, and DeviceAddress formats that result.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;

using Add.Utilities;
using Add.InterfacesEx;

namespace SoldeMex.Iec6205646Transport
{
    public class TransportConfigBase : INotifyPropertyChanged
    {
        #region physical layer settings

        /// <summary>
        /// Read directly by derived transports: the TCP transport switches on it when connecting
        /// and disconnecting. No member of this class assigns it.
        /// </summary>
        internal TransportMode _mode;

        // адреса отображены как шестнадцатиричные коды
        // в формате HDLC

        [Category("HDLC-address")]
        public byte PhysicalDeviceAddressLength
        {
            get { return _physicalDeviceAddressLength; }
            set
            {
                // MakeDeviceAddress handles only lengths 0, 1 and 2, so larger values are cut to
                // 2; for example 5 becomes 2.
                if (value > 2) value = 2;
                if (_physicalDeviceAddressLength != value)
                {
                    _physicalDeviceAddressLength = value;
                    // The event names DeviceAddress rather than this property because the
                    // formatted address is what changes for listeners.
                    OnPropertyChanged("DeviceAddress");
                }
            }
        }
        private byte _physicalDeviceAddressLength = 0x01;

        [Category("HDLC-address")]
        public ushort PhysicalDeviceAddress
        {
            get { return _physicalDeviceAddress; }
            set
            {
                // 0x3FFF is the largest 14-bit value, the most the four-byte form can hold as two
                // 7-bit halves; 0x4000 becomes 0x3FFF.
                if (value > 0x3FFF) value = 0x3FFF;
                if (_physicalDeviceAddress != value)
                {
                    _physicalDeviceAddress = value;
                    OnPropertyChanged("DeviceAddress");
                }
            }
        }
        private ushort _physicalDeviceAddress = 0x20;

        [Category("HDLC-address")]
        public ushort LogicalDeviceAddress
        {
            get { return _logicalDeviceAddress; }
            set
            {
                if (value > 0x3FFF) value = 0x3FFF;
                if (_logicalDeviceAddress != value)
                {
                    _logicalDeviceAddress = value;
                    OnPropertyChanged("DeviceAddress");
                }
            }
        }
        private ushort _logicalDeviceAddress = 0x01;

        [Category("HDLC-address")]
        public string DeviceAddress
        {
            get
            {
                // With the defaults (length 1, logical 0x01, physical 0x20) this returns "01-20".
                return BitConverter.ToString(MakeDeviceAddress());
            }
        }

        public byte[] MakeDeviceAddress()
        {
            // Each output byte carries 7 address bits, high half first in the four-byte form. For
            // example, physical 0x0081 gives 0x01, 0x01 there, while the shorter forms keep only
            // the low 7 bits, so 0x0081 becomes 0x01.
            switch (_physicalDeviceAddressLength)
            {
                case 0x00:
                    return new byte[] {(byte) ((_logicalDeviceAddress & 0x7F))};
                case 0x01:
                    return new byte[]
                               {
                                   (byte) ((_logicalDeviceAddress & 0x7F)),
                                   (byte) ((_physicalDeviceAddress & 0x7F))
                               };
                case 0x02:
                    return new byte[]
                               {
                                   (byte) ((_logicalDeviceAddress >> 7 & 0x7F)),
                                   (byte) ((_logicalDeviceAddress & 0x7F)),
                                   (byte) ((_physicalDeviceAddress >> 7 & 0x7F)),
                                   (byte) ((_physicalDeviceAddress & 0x7F))
                               };
                default:
                    {
                        // The length setter clamps to 2, so this branch is not reached through
                        // PhysicalDeviceAddressLength.
                        throw new InvalidOperationException("Invalid PhysicalDeviceAddressLength");
                    }
            }
        }

        #endregion

        /// <summary>
        /// Серийный номер счетчика
        /// </summary>
        public ulong? DeviceSerialFilter
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
