/*
 * States of a command, numbered implicitly from New at 0 to Error at 3.
 */
namespace DorlaNex.Common.Types
{
    public enum CommandStatus
    {
        New = 0x0,
        Sent,
        JobTTDisOut,
        Error
    }
}
