/*
 * Lists the baud rates, each with the character that stands for it in handshake messages; two
 * extra names are aliases of Bd9600.
 */
namespace Add.Iec62056_21.DirectLocalDataExchange
{
    public enum Baudrate
    {
        Bd300 = '0',
        Bd600 = '1',
        Bd1200 = '2',
        Bd2400 = '3',
        Bd4800 = '4',
        Bd9600 = '5',
        Baudrate_9600_bod = Bd9600,
        Baudrate9600 = Bd9600,
        Bd19200 = '6',
        Bd38400 = '7',
        Bd57600 = '8',
        Bd115200 = '9',
        Bd230400 = 'A',
        Bd460800 = 'B',
        Bd921600 = 'C'
    }
}
