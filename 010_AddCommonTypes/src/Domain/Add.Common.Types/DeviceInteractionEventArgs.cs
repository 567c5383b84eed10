/*
 * Event data that carries a settable InternalDeviceId naming the device involved.
 */
using System;
using DorlaNex.Common.Types;

namespace Add.Common.Types
{
    public class DeviceInteractionEventArgs : EventArgs
    {
        public InternalDeviceId DeviceId { get; set; }
    }
}
