/*
 * Entry point for the default format: a stream starts with one version byte, followed by the root
 * object written as a tagged, named IBitSerializable record. Deserializing checks that byte before
 * rebuilding the object from the recorded type name.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    public static class BitSerializer {
        private const BitSerializationVersion VERSION = BitSerializationVersion.Default;

        public static byte[] Serialize(object @object) {
            using (var stream = new MemoryStream()) {
                Serialize(stream, @object);
                return stream.ToArray();
            }
        }

        public static void Serialize(Stream stream, object @object) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (@object == null) {
                throw new ArgumentNullException("object");
            }
            
            // The version byte is written before the IBitSerializable check, so a rejected object
            // still leaves one byte in the caller's stream.
            BitStreamHelper.WriteByte(stream, (byte)VERSION);            
            var serializable = @object as IBitSerializable;

            if (serializable == null) {
                throw new BitSerializationException("Serializable object must implement IBitSerializable");
            }

            new BitWriterDefault(stream).Write(serializable);
        }

        public static object Deserialize(byte[] bytes) {
            using (var stream = new MemoryStream(bytes)) {
                return Deserialize(stream);
            }
        }

        public static object Deserialize(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (BitStreamHelper.ReadByte(stream) != (byte)VERSION) {
                throw new BitSerializationException("Unexpected serialized version");
            }

            // The root type comes from the stream, so callers cast the returned object themselves.
            return new BitReaderDefault(stream).ReadIBitSerializable();
        }
    }
}
