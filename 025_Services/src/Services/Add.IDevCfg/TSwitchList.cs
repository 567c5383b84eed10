namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TSwitchList of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TSwitchList
    {
    }
}
