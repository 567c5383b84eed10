/*
 * Entry point for the compact format: after the version byte the root object writes its fields
 * directly, with no tag or type name, so the reader must name the type through T. Nested
 * IBitSerializable values are refused in both directions.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    public static class BitSerializerCompact {
        private const BitSerializationVersion VERSION = BitSerializationVersion.Compact;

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

            // As in the default format, this byte is written before the object is checked.
            BitStreamHelper.WriteByte(stream, (byte)VERSION);
            var serializable = @object as IBitSerializable;

            if (serializable == null) {
                throw new BitSerializationException("Serializable object must implement IBitSerializable");
            }

            new BitWriterCompact(stream).WriteInternal(serializable);
        }

        public static T Deserialize<T>(byte[] bytes) where T : IBitSerializable,new(){
            using (var stream = new MemoryStream(bytes)) {
                return Deserialize<T>(stream);
            }
        }

        public static T Deserialize<T>(Stream reader) where T : IBitSerializable, new() {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            if (BitStreamHelper.ReadByte(reader) != (byte)VERSION) {
                throw new BitSerializationException("Unexpected serialized format");
            }

            // If nothing follows the version byte, the result is a new T with only its constructor
            // defaults.
            return new BitReaderCompact<T>(reader).ReadIBitSerializableInternal();
        }
    }
}
