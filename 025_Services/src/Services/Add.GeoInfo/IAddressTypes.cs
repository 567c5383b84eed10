/*
 * Declares the children of an address type as a collection that can be indexed by ID, knows its
 * parent type and creates a new type from a name.
 */
namespace Add.GeoInfo
{
    #region using

    using System.Collections.Generic;

    #endregion

    public interface IAddressTypes : ICollection<IAddressType>
    {
        IAddressType this[int id] { get; }

        IAddressType Parent { get; }

        IAddressType Add(string name);
    }
}
