/*
 * Declares the entry point to a tree of address units: its root, lookup by integer ID, a settable
 * event handler, and formatted addresses for many unit IDs at once.
 */
namespace Add.GeoInfo
{
    using System.Collections.Generic;

    public interface IAddressStorage
    {
        IAddressUnit Root { get; }

        IAddressUnit UnitFromID(int id);

        IUnitEventHandler EventHandler { get; set; }
        
        Dictionary<int, string> GetUnitsAddress(int[] ids, string format);
    }
}
