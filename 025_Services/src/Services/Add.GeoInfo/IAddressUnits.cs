/*
 * Declares the children of an address unit as a collection that can be indexed by ID, adds a unit
 * from a type and a name, sorts in place with a comparer, reloads, and exports itself as UnitData
 * records.
 */
namespace Add.GeoInfo
{
    #region using

    using System.Collections.Generic;

    #endregion

    public interface IAddressUnits : ICollection<IAddressUnit>
    {
        IAddressUnit this[int id] { get; }

        IAddressUnit Parent { get; }

        IAddressUnit Add(IAddressType type, string name);

        void Sort(IComparer<IAddressUnit> comparer);

        void Reload();

        UnitData[] GetData();
    }
}
