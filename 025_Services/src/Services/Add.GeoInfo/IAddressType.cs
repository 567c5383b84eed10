/*
 * Describes address types as a tree in which each type has a parent, child types, small and large
 * icons, a Final flag and named properties with default values, and can update or remove itself.
 */
namespace Add.GeoInfo
{
    public interface IAddressType
    {
        IAddressType Parent { get; }
        IAddressTypes Children { get; }
        int ID { get; }
        string Name { get; set; }
        bool Final { get; set; }
        byte[] IconSmall { get; set; }
        byte[] IconLarge { get; set; }

        void Update();
        void Remove();

        ITypeProperties Properties { get; }
    }

    public interface ITypeProperty
    {
        string Name { get; set; }
        string DefaultValue { get; set; }
    }
}
