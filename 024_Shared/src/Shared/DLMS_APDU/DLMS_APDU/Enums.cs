namespace DLMS_APDU
{
    /// <summary>
    /// Codes are explicit and have gaps (5 to 8, 10). IStsTokenManager.TokenState repeats them as
    /// negatives, so any change here needs the matching change there.
    /// </summary>
    public enum Data_Access_Result
    {
        success =
        0,
        // data access
        hardware_fault =
        1,
        temporary_failure =
        2,
        read_write_denied =
        3,
        // the opcode is 4 because the 'object unknown' exception already
        // exists in layer 1
        object_undefined =
        4,
        object_class_inconsistent =
        9,
        object_unavailable =
        11,
        type_unmatched =
        12,
        scope_of_access_violated =
        13,
        data_block_unavailable =
        14,
        long_Get_aborted =
        15,
        no_long_Get_in_progress =
        16,
        long_Set_aborted =
        17,
        no_long_Set_in_progress =
        18,
        // data access result
        other_reason =
        250,
    }
}
