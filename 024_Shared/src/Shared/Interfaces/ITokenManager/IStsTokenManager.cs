/*
 * Defines reply codes for token delivery and a service for named token tasks. TokenState packs
 * several ranges into one int enum. Its negative values are the DLMS Data_Access_Result codes
 * negated, so hardware_fault 1 becomes -1. Zero to 14 are device and internal states, 255 to 257
 * are result failures, and 258 and 259 are task progress states. In IStsTokenManager, Add returns
 * an int, while GetDetails and Delete take an int id.
 */
using Add.Interfaces;
using Add.Common;
using System.Xml.Serialization;

namespace Add.StsTokenManager
{
    // describes reply state from device
    public enum TokenState
    {
        //ref_lstate
        hardware_fault = -1,
        temporary_failure = -2,
        read_write_denied = -3,
        object_undefined = -4,
        object_class_inconsistent = -9,
        object_unavailable = -11,
        type_unmatched = -12,
        scope_of_access_violated = -13,
        data_block_unavailable = -14,
        long_Get_aborted = -15,
        no_long_Get_in_progress = -16,
        long_Set_aborted = -17,
        no_long_Set_in_progress = -18,
        other_reason = -250,


        // csrc_lstate
        Ok = 0,
        ErrorCRC = 1,
        Duplicate = 2,
        InvalidClass = 3,
        NoAccess = 4,
        NotSupported = 5,
        ErrorBusy = 6,
        
        // СРС internal errors
        StsAccept = 7,
        ErrorOldTid = 8,
        ErrorDupTid = 9,
        ErrorCreditOverflow = 10,
        ErrorDdtk = 11,
        Sts1StKct = 12,
        Sts2NdKct = 13,
        StsKctOk = 14,

        /// <summary>
        /// Values from 256 up do not fit in a byte, so storing a TokenState needs more than one
        /// byte.
        /// </summary>
        InvalidAPDU = 255,
        InvalidResult = 256,
        Timeout = 257,

        //csrc_tstate_t
        New = 258,
        Sent = 259
    }

    // Describes token task state
    public enum TokenTaskStatus
    {
        Started = 0,
        Ok = 1,
        WithErrors = 2
    } ;

    public interface IStsTokenManager : IUniqueService
    {
        int Add(string name, DevToken[] tokens);
        TokenTask[] Get();
        TokenInfo[] GetDetails(int id);
        void Delete(int id);
    }
}
