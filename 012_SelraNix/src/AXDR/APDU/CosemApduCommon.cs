namespace SelraNix
{
    /// <summary>
    /// Enapsulates common attributes of cosem APDU with short name references
    /// </summary>
    public abstract class CosemApduSn : CosemApdu
    {
    }
}
