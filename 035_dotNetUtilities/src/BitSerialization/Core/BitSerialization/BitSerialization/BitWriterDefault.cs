/*
 * Writes the default format: primitives become a type tag plus their BitConverter bytes, and
 * strings and byte arrays choose the short or long length form by size. Nested objects are written
 * as tag, type name and their own fields.
 */
using System;
using System.IO;
using System.Text;
using Add.Utilities.Extensions;

namespace Add.Utilities.Serializers {
    internal class BitWriterDefault : BitWriter {
        public BitWriterDefault(Stream stream) : base(stream) {
        }

        /// <summary>
        /// Only the tag is written; ReadNull consumes it on the other side.
        /// </summary>
        public override void WriteNull() {
            WriteType(BitSerializableType.Null);
        }

        public override void Write(byte value) {
            WriteValueBytes(new[] { value }, BitSerializableType.Byte);
        }

        public override void Write(bool value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Boolean);
        }

        public override void Write(char value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Char);
        }

        public override void Write(double value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Double);
        }

        public override void Write(short value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Int16);
        }

        public override void Write(int value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Int32);
        }

        public override void Write(long value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Int64);
        }

        public override void Write(float value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.Single);
        }

        public override void Write(ushort value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.UInt16);
        }

        public override void Write(uint value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.UInt32);
        }

        public override void Write(ulong value) {
            WriteValueBytes(BitConverter.GetBytes(value), BitSerializableType.UInt64);
        }

        /// <summary>
        /// A null string throws, so a nullable field needs WriteNull written in its place.
        /// </summary>
        public override void Write(string value) {
            if (value == null) {
                throw new BitSerializationException("Can not encode null string");
            }
            
            byte[] valueBytes;
            try {
                valueBytes = Encoding.UTF8.GetBytes(value);
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not encode string to byte array");
            }

            // The limit counts UTF-8 bytes, not chars: 30000 Cyrillic letters encode to 60000
            // bytes and use the 2-byte length, while 40000 encode to 80000 and use the 4-byte one.
            if (valueBytes.Length > BitSerializerConstants.VARIABLE_VALUE_MAX_SIZE) {
                WriteBigVariableValueBytes(valueBytes, BitSerializableType.BigString);
            }
            else {
                WriteVariableValueBytes(valueBytes, BitSerializableType.String);
            }
        }

        public override void Write(byte[] value) {
            // Same 65535-byte limit as strings, choosing between the 2-byte and 4-byte length
            // forms.
            if (value.Length > BitSerializerConstants.VARIABLE_VALUE_MAX_SIZE) {
                WriteBigVariableValueBytes(value, BitSerializableType.BigByteArray);
            }
            else {
                WriteVariableValueBytes(value, BitSerializableType.ByteArray);
            }
        }

        /// <summary>
        /// The tag and name let BitReaderDefault recreate the type; the object then writes its
        /// fields through a fresh writer on the same stream, so nested values recurse in place.
        /// </summary>
        public override void Write(IBitSerializable value) {
            try {
                StreamHelper.WriteByte((byte) BitSerializableType.IBitSerializable);
                Write(value.GetType().SimpleQualifiedName());
                value.Write(new BitWriterDefault(StreamHelper.Stream));
            }
            catch (BitSerializationException) {
                // Rethrown unchanged so errors from nested writes are not wrapped twice.
                throw;
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not serialize IBitSerializable value");
            }
        }

        public override void Write(DateTime value) {
            // ToBinary keeps the Kind together with the ticks, and ReadDateTime reverses it with
            // FromBinary.
            WriteValueBytes(BitConverter.GetBytes(value.ToBinary()), BitSerializableType.DateTime);
        }
    }
}
