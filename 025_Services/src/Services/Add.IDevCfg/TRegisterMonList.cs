namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TRegisterMonList of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TRegisterMonList
    {
    }
}
