/*
 * Declares callbacks for a unit being added, removed or changed, plus a UnitEvent delegate that
 * carries the sender and the affected unit.
 */
namespace Add.GeoInfo
{
    #region using


    #endregion

    public delegate void UnitEvent(object sender, IAddressUnit unit);

    public interface IUnitEventHandler
    {
        void OnUnitAdded(IAddressUnit unit);

        void OnUnitRemoved(IAddressUnit unit);
        
        void OnUnitChanged(IAddressUnit unit);
    }
}
