/*
 * Base for the typed writers: each value starts with its one-byte type tag, and fixed-size values
 * follow with their raw bytes. Variable-size values put a 2- or 4-byte length in machine byte
 * order between tag and payload, which is the layout BitReader expects.
 */
using System;
using System.IO;
using System.Text;

namespace Add.Utilities.Serializers {
    public abstract class BitWriter {
        protected readonly BitStreamHelper StreamHelper;

        public abstract void WriteNull();
        public abstract void Write(byte value);
        public abstract void Write(bool value);
        public abstract void Write(char value);
        public abstract void Write(double value);
        public abstract void Write(short value);
        public abstract void Write(int value);
        public abstract void Write(long value);
        public abstract void Write(float value);
        public abstract void Write(ushort value);
        public abstract void Write(uint value);
        public abstract void Write(ulong value);
        public abstract void Write(string value);
        public abstract void Write(byte[] value);
        public abstract void Write(IBitSerializable value);
        public abstract void Write(DateTime value);

        protected BitWriter(Stream stream) {
            StreamHelper = new BitStreamHelper(stream);
        }

        protected void WriteType(BitSerializableType type) {
            StreamHelper.WriteByte((byte) type);
        }

        protected void WriteValueBytes(byte[] valueBytes, BitSerializableType type) {
            WriteType(type);
            StreamHelper.WriteByteArray(valueBytes);
        }

        /// <summary>
        /// The length is cast to ushort, so payloads above 65535 bytes must go through
        /// WriteBigVariableValueBytes; e.g. 5 bytes on a little-endian machine produce the tag, 05,
        /// 00, then the payload.
        /// </summary>
        protected void WriteVariableValueBytes(byte[] valueBytes, BitSerializableType type) {
            WriteType(type);

            byte[] valueSize = BitConverter.GetBytes((ushort) valueBytes.Length);
            StreamHelper.WriteByteArray(valueSize);

            StreamHelper.WriteByteArray(valueBytes);
        }

        /// <summary>
        /// The reader picks the 4-byte length only when bit 128 of the tag is set, so the type
        /// passed here must carry that bit.
        /// </summary>
        protected void WriteBigVariableValueBytes(byte[] valueBytes, BitSerializableType type) {
            WriteType(type);

            byte[] valueSize = BitConverter.GetBytes(valueBytes.Length);
            StreamHelper.WriteByteArray(valueSize);


            StreamHelper.WriteByteArray(valueBytes);
        }
    }
}
