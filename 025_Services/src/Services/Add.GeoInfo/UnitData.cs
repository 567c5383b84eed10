/*
 * Holds one serializable record with a unit's name, its type ID and the unit itself.
 */
namespace Add.GeoInfo
{
    #region using

    using System;

    #endregion

    [Serializable]
    public struct UnitData
    {
        public string Name;
        public int TypeID;
        public IAddressUnit Unit;
    }
}
