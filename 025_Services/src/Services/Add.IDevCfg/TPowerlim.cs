namespace Add.IDevCfg
{
    using System;

    /// <summary>
    /// TPowerlim of the device configuration service (IServiceDevConfig).
    /// </summary>
    [Serializable]
    public struct TPowerlim
    {
    }
}
