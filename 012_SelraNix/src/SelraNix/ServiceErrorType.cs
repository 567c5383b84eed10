namespace SelraNix
{
    /// <summary>
    /// Enumerations for defining the type of service error
    /// </summary>
    public enum ServiceErrorType : byte
    {
        /// <summary>
        ///  ApplicationReference
        /// </summary>
        ApplicationReference    = 0x00,
        /// <summary>
        /// HardwareResource
        /// </summary>
        HardwareResource        = 0x01,
        /// <summary>
        /// VdeStateError
        /// </summary>
        VdeStateError           = 0x02,
        /// <summary>
        /// Service
        /// </summary>
        Service                 = 0x03,
        /// <summary>
        /// Definition
        /// </summary>
        Definition              = 0x04,
        /// <summary>
        /// Access
        /// </summary>
        Access                  = 0x05,
        /// <summary>
        /// Initiate
        /// </summary>
        Initiate                = 0x06,
        /// <summary>
        /// LoadDataSet
        /// </summary>
        LoadDataSet             = 0x07,
        /// <summary>
        /// Task
        /// </summary>
        Task                    = 0x09
    }
}
