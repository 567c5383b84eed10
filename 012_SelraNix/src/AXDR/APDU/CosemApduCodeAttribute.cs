using System;

namespace SelraNix
{
    /// <summary>
    /// Names the APDU code (as written in the standard) of an APDU sub-type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CosemApduCodeAttribute : Attribute
    {
        /// <summary>
        /// The APDU code, e.g. "GET_REQUEST_NORMAL".
        /// </summary>
        public string APDUString { get; set; }
    }
}
