/*
 * Holds one parsed key of a client context: its KeyId, the key bytes, and the frame counter
 * instance id, which is null when logical names were ignored.
 */
namespace Add.DevicesSecurityContexts
{
    public class SecurityKey
    {
        public KeyId KeyId { get; private set; }

        public byte[] Key { get; private set; }

        public string FrameCounterInstanceId { get; private set; }

        public SecurityKey(KeyId keyId, byte[] key, string frameCounterInstanceId)
        {
            KeyId = keyId;
            Key = key;
            FrameCounterInstanceId = frameCounterInstanceId;
        }
    }
}
