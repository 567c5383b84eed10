/*
 * Carries the outcome of a data link operation in nullable slots, where null means the value was
 * never set. Each constructor fills one group, and the Store methods overwrite a group on an
 * existing instance. One object can therefore hold a connect result, a disconnect result, a
 * disconnect reason and up to two data indications at the same time.
 */
namespace Add.HDLC.DLLayerCore
{
    internal class InternalCallEventArguments
    {
        public ConnectResult? ConnectResult { get; private set; }
        public DisconnectResult? DisconnectResult { get; private set; }
        public DisconnectIndicationReason? DisconnectIndicationReason { get; private set; }
        public DataIndicationResult? DataIndicationResult { get; private set; }
        public DataIndicationReason? DataIndicationReason { get; private set; }
        /// <summary>
        /// Second data indication slot. Only StoreDataIndicationArgs2 sets it, and it is
        /// independent of the first slot.
        /// </summary>
        public DataIndicationResult? DataIndicationResult2 { get; private set; }
        public DataIndicationReason? DataIndicationReason2 { get; private set; }
        public byte[] DataIndicationBuffer { get; private set; }
        public byte[] DataIndicationBuffer2 { get; private set; }

        /// <summary>
        /// Leaves every slot null so the Store methods can fill them later.
        /// </summary>
        public InternalCallEventArguments()
        {
        }

        public InternalCallEventArguments(ConnectResult result)
        {
            ConnectResult = result;
        }

        public InternalCallEventArguments(DisconnectResult result)
        {
            DisconnectResult = result;
        }

        public InternalCallEventArguments(DisconnectIndicationReason reason)
        {
            DisconnectIndicationReason = reason;
        }

        public InternalCallEventArguments(DataIndicationResult result, DataIndicationReason reason, byte[] data)
        {
            DataIndicationResult = result;
            DataIndicationReason = reason;
            // The data array is stored as given, not copied.
            DataIndicationBuffer = data;
        }

        public void StoreConnectResultArg(ConnectResult result)
        {
            ConnectResult = result;
        }

        public void StoreDisconnectResultArg(DisconnectResult result)
        {
            DisconnectResult = result;
        }

        public void StoreDisconnectIndicationReasonArg(DisconnectIndicationReason reason)
        {
            DisconnectIndicationReason = reason;
        }

        public void StoreDataIndicationArgs(DataIndicationResult result, DataIndicationReason reason, byte[] data)
        {
            DataIndicationResult = result;
            DataIndicationReason = reason;
            DataIndicationBuffer = data;
        }

        public void StoreDataIndicationArgs2(DataIndicationResult result, DataIndicationReason reason, byte[] data)
        {
            DataIndicationResult2 = result;
            DataIndicationReason2 = reason;
            DataIndicationBuffer2 = data;
        }
    }
}
