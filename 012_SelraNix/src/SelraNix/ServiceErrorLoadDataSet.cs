namespace SelraNix
{
    /// <summary>
    ///   Values of the error detail - load-data-set service error
    /// </summary>
    public enum ServiceErrorLoadDataSet : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// PrimitiveOutOfSequence
        /// </summary>
        PrimitiveOutOfSequence  = 0x01,
        /// <summary>
        /// NotLoadable
        /// </summary>
        NotLoadable             = 0x02,
        /// <summary>
        /// DataSetSizeTooLarge
        /// </summary>
        DataSetSizeTooLarge     = 0x03,
        /// <summary>
        /// NotAwaitedSegment
        /// </summary>
        NotAwaitedSegment       = 0x04,
        /// <summary>
        /// InterpretationFailure
        /// </summary>
        InterpretationFailure   = 0x05,
        /// <summary>
        /// StorageFailure
        /// </summary>
        StorageFailure          = 0x06,
        /// <summary>
        /// DataSetNotReady
        /// </summary>
        DataSetNotReady         = 0x07
    }
}
