namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TTariffName of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TTariffName
    {
    }
}
