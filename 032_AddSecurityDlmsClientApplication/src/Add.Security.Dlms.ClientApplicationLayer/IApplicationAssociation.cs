/*
 * Contract for an association with one server, identified by TServerReference. Callers open,
 * release, reset or clean it up, and outcomes arrive through the opened, released, rejected and
 * error events.
 */
using System;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public interface IApplicationAssociation<TServerReference>
    {
        event Action<AssociationOpenedArgs<TServerReference>> AssociationOpened;
        event Action<AssociationRelisedArgs<TServerReference>> AssociationReleased;
        event Action<AssociationRejectedArgs<TServerReference>> AssociationRejected;
        event Action<ErrorArgs<TServerReference>> Error;

        bool IsInWorkingState { get; }

        void Reset();
        void OpenAssociation();
        void ReleaseAssociation();

        void Cleanup();
    }
}
