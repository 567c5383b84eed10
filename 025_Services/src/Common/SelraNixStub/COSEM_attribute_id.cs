/*
 * Lists numeric COSEM attribute ids; only id 2, named Data, is defined.
 */
namespace SelraNixStub
{
    public enum COSEM_attribute_id
    {
        Data = 2
    }
}
