/*
 * Maps COSEM interface class names to numeric class ids; the value 2 has no member here.
 */
namespace SelraNixStub
{
    public enum COSEM_class_id
    {
        Data = 1,
        Register = 3,
        Extended_Register = 4,
        Demand_Register = 5,
        Register_Activation = 6,
        Profile_Generic = 7,
        Clock = 8,
        Script_Table = 9,
        Schedule = 10,
    }
}
