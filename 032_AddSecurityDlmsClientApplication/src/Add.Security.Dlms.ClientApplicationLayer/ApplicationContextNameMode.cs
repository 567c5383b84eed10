// ReSharper disable InconsistentNaming
namespace Add.Security.Dlms.ClientApplicationLayer
{
    /// <summary>
    /// Only LnNoCiphering changes the result. Auto gives the same ciphering context as LnCiphering
    /// for every level except LowestLevelSecurity.
    /// </summary>
    public enum ApplicationContextNameMode
    {
        /// <summary>
        /// Context name will be chosen by authentication level
        /// </summary>
        Auto,

        /// <summary>
        /// Context name will be Logical Name Referencing No Ciphering
        /// </summary>
        LnNoCiphering,

        /// <summary>
        /// Context name will be Logical Name Referencing Ciphering
        /// </summary>
        LnCiphering
    }
}
