namespace Add.GeoInfo
{
    /// <summary>
    /// The properties of an address type (IAddressType.Properties).
    /// </summary>
    public interface ITypeProperties
    {
    }
}
