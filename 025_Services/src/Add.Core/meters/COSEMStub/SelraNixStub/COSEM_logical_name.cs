/*
 * Three static six-byte logical names, held in public writable arrays, so a change to one element
 * is seen by every user.
 */
namespace SelraNixStub
{
    public class COSEM_logical_name
    {
        public COSEM_logical_name()
        {
        }

        public static byte[] passport = { 0x00, 0x00, 0x80, 0x00, 0x00, 0xFF };
        public static byte[] table_interfaces = { 0x00, 0x00, 0x86, 0x80, 0x00, 0xFF };
        public static byte[] aiu_config = { 0x00, 0x00, 0x88, 0x80, 0x00, 0xFF };
    }
}
