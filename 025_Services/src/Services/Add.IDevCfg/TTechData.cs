namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TTechData of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TTechData
    {
    }
}
