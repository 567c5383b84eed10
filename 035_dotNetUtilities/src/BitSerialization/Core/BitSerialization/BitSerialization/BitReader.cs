/*
 * Base for the typed readers: it wraps the stream in a BitStreamHelper and holds the shared checks
 * for the rule that every value begins with a one-byte type tag. Fixed-size values are read as tag
 * plus payload, and variable-size ones as tag, a 2- or 4-byte length and payload. An optional
 * value can be probed with TryReadType. Length and Position are read directly, so the stream must
 * support both.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    public abstract class BitReader {
        protected BitStreamHelper StreamHelper;

        public abstract bool ReadNull();
        public abstract byte ReadByte();
        public abstract bool ReadBoolean();
        public abstract char ReadChar();
        public abstract double ReadDouble();
        public abstract short ReadInt16();
        public abstract int ReadInt32();
        public abstract long ReadInt64();
        public abstract float ReadSingle();
        public abstract ushort ReadUInt16();
        public abstract uint ReadUInt32();
        public abstract ulong ReadUInt64();
        public abstract string ReadString();
        public abstract DateTime ReadDateTime();
        public abstract byte[] ReadByteArray();
        public abstract object ReadIBitSerializable();

        protected BitReader(Stream stream) {
            StreamHelper = new BitStreamHelper(stream);
        }

        public bool EndOfStream {
            get { return StreamHelper.Stream.Length - StreamHelper.Stream.Position < 1; }
        }

        /// <summary>
        /// Consumes the tag only when it matches; otherwise Position steps back one byte so the
        /// next typed read sees the same tag, which lets ReadNull act as a peek.
        /// </summary>
        protected bool TryReadType(BitSerializableType expectedType) {
            if (EndOfStream) {
                return false;
            }

            if (StreamHelper.ReadByte() != (byte)expectedType) {
                StreamHelper.Stream.Position--;
                return false;
            }

            return true;
        }

        protected byte[] ReadValueBytes(int resultSize, 
                                        BitSerializableType resultType) {
            // Needs the tag plus the payload, e.g. 5 bytes for an Int32; the check runs before
            // anything is consumed, so a short stream throws without moving Position.
            if (StreamHelper.Stream.Length - StreamHelper.Stream.Position < resultSize + 1) {
                throw new BitSerializationException(
                    "Can not read {0}. Stream length to small.", 
                    resultType);
            }

            int serializableTypeId = StreamHelper.ReadByte();
            if ((byte) serializableTypeId != (byte) resultType) {
                throw new BitSerializationException(
                    "Incorrect reading. Expected read type {0} but actual serialized is {1}", 
                    resultType, 
                    (BitSerializableType) (byte) serializableTypeId);
            }

            return StreamHelper.ReadByteArray(resultSize);
        }

        protected byte[] ReadVariableValueBytes(BitSerializableType resultType) {
            // Three bytes is the smallest record: the tag and a 2-byte length, since an empty
            // payload has length 0.
            if (StreamHelper.Stream.Length - StreamHelper.Stream.Position < 3) {
                throw new BitSerializationException(
                    "Can not read {0}. Stream length to small.", 
                    resultType);
            }

            byte serializableTypeId = StreamHelper.ReadByte();
            // Bit 128 of the tag marks a 4-byte length; it is cleared before the comparison, so a
            // flagged tag still matches its base type.
            byte resultTypeId = (byte)(serializableTypeId & ~BitSerializerConstants.BIG_VARIABLE_DATA_FLAG);
            bool bigDataFlag = (serializableTypeId & BitSerializerConstants.BIG_VARIABLE_DATA_FLAG) != 0;

            if (resultTypeId != (byte)resultType) {
                throw new BitSerializationException(
                    "Incorrect reading. Expected read type {0} but actual serialized is {1}", 
                    resultType, 
                    (BitSerializableType) serializableTypeId);
            }

            // In the short form the earlier 3-byte check already covers the 2-byte length; the
            // long form needs 4 bytes after the tag.
            if (bigDataFlag && StreamHelper.Stream.Length - StreamHelper.Stream.Position < 4) {
                throw new BitSerializationException(
                    "Can not read {0}. Stream length to small.", 
                    resultType);
            }

            // Lengths are decoded with BitConverter in machine byte order, matching how BitWriter
            // encodes them.
            int valueLength = bigDataFlag
                                   ? BitConverter.ToInt32(
                                       StreamHelper.ReadByteArray(BitSerializerConstants.VARIABLE_BIG_VALUE_LENGTH_SIZE), 
                                       0)
                                   : BitConverter.ToUInt16(
                                       StreamHelper.ReadByteArray(BitSerializerConstants.VARIABLE_VALUE_LENGTH_SIZE), 
                                       0);

            if (StreamHelper.Stream.Length - StreamHelper.Stream.Position < valueLength) {
                throw new BitSerializationException(
                    "Can not read {0} value. Stream length to small.", 
                    (BitSerializableType) resultType);
            }

            return StreamHelper.ReadByteArray(valueLength);
        }
    }
}
