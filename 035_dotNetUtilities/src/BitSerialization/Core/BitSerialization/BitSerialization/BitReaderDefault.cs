/*
 * Reads the default format: each primitive is checked against its type tag and decoded with
 * BitConverter, strings and byte arrays go through the variable-length path, and nested objects
 * are rebuilt from a type name stored in the stream. Every read advances the shared stream, so
 * values must be read in the order they were written.
 */
using System;
using System.IO;
using System.Text;

namespace Add.Utilities.Serializers {
    internal class BitReaderDefault : BitReader {
        public BitReaderDefault(Stream stream) : base(stream) {}

        /// <summary>
        /// Returns false and leaves the stream unchanged when the next tag is not Null, so a caller
        /// can test for a null before reading the real value.
        /// </summary>
        public override bool ReadNull() {
            return TryReadType(BitSerializableType.Null);
        }

        public override byte ReadByte() {
            return ReadValueBytes(1, BitSerializableType.Byte)[0];
        }

        public override bool ReadBoolean() {
            // One byte, matching BitConverter.GetBytes(bool) on the writing side.
            return BitConverter.ToBoolean(ReadValueBytes(1, BitSerializableType.Boolean), 0);
        }

        public override char ReadChar() {
            return BitConverter.ToChar(ReadValueBytes(2, BitSerializableType.Char), 0);
        }

        public override double ReadDouble() {
            return BitConverter.ToDouble(ReadValueBytes(8, BitSerializableType.Double), 0);
        }

        public override short ReadInt16() {
            return BitConverter.ToInt16(ReadValueBytes(2, BitSerializableType.Int16), 0);
        }

        public override int ReadInt32() {
            return BitConverter.ToInt32(ReadValueBytes(4, BitSerializableType.Int32), 0);
        }

        public override long ReadInt64() {
            return BitConverter.ToInt64(ReadValueBytes(8, BitSerializableType.Int64), 0);
        }

        public override float ReadSingle() {
            return BitConverter.ToSingle(ReadValueBytes(4, BitSerializableType.Single), 0);
        }

        public override ushort ReadUInt16() {
            return BitConverter.ToUInt16(ReadValueBytes(2, BitSerializableType.UInt16), 0);
        }

        public override uint ReadUInt32() {
            return BitConverter.ToUInt32(ReadValueBytes(4, BitSerializableType.UInt32), 0);
        }

        public override ulong ReadUInt64() {
            return BitConverter.ToUInt64(ReadValueBytes(8, BitSerializableType.UInt64), 0);
        }

        /// <summary>
        /// Accepts the String tag with either length form, then decodes the payload as UTF-8;
        /// decode failures are wrapped.
        /// </summary>
        public override string ReadString() {
            byte [] valueBytes = ReadVariableValueBytes(BitSerializableType.String);
            try {
                return Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Length);
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not decode string from byte array");
            }
        }

        public override DateTime ReadDateTime() {
            // The Int64 is the value from DateTime.ToBinary, so the Kind is carried along with the
            // ticks.
            return DateTime.FromBinary(
                BitConverter.ToInt64(ReadValueBytes(8, BitSerializableType.DateTime), 0));
        }

        public override byte[] ReadByteArray() {
            return ReadVariableValueBytes(BitSerializableType.ByteArray);
        }

        /// <summary>
        /// Expects the IBitSerializable tag, then the type name as a String record, then whatever
        /// the object's own Read consumes.
        /// </summary>
        public override object ReadIBitSerializable() {
            if (EndOfStream) {
                throw new BitSerializationException(
                    "Can not read IBitSerializable. Stream length to small.");
            }

            int serializableTypeId = StreamHelper.ReadByte();
            if ((byte)serializableTypeId != (byte)BitSerializableType.IBitSerializable) {
                throw new BitSerializationException(
                    "Incorrect reading. Expected read type {0} but actual serialized is {1}", 
                    BitSerializableType.IBitSerializable, 
                    (BitSerializableType) serializableTypeId);
            }

            string typeName = ReadString();
            object result;
            try {
                // Type.GetType must be able to resolve the name from here, and the type must
                // implement IBitSerializable before any instance is created.
                var type = Type.GetType(typeName);
                if (type == null || !typeof(IBitSerializable).IsAssignableFrom(type)) {
                    throw new BitSerializationException("Can not get type {0}.", typeName);
                }

                // Activator.CreateInstance needs a public parameterless constructor.
                result = Activator.CreateInstance(type);
            }
            catch (BitSerializationException) {
                throw;
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not create instanse of {0}.", typeName);
            }

            try {
                ((IBitSerializable) result).Read(new BitReaderDefault(StreamHelper.Stream));
            } catch (BitSerializationException) {
                throw;
            } catch (Exception e) {
                throw new BitSerializationException(e, "External deserialize error.");
            }

            return result;
        }
    }
}
