namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TTariff of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TTariff
    {
    }
}
