namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TDeviceIds of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TDeviceIds
    {
    }
}
