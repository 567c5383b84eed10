/*
 * Wraps raw Stream access so every read and write failure surfaces as BitSerializationException.
 * The static methods take any stream, and the instance methods forward to the stored one that the
 * readers and writers share.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    public class BitStreamHelper {
        public readonly Stream Stream;

        public BitStreamHelper(Stream stream) {
            Stream = stream;
        }

        public static void WriteByte(Stream stream, byte value) {
            try {
                stream.WriteByte(value);
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not write byte to Stream", e);
            }
        }

        public static void WriteByteArray(Stream stream, byte[] value) {
            try {
                stream.Write(value, 0, value.Length);
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not write byte array to Stream", e);
            }
        }

        public static byte ReadByte(Stream stream) {
            try {
                var result = stream.ReadByte();

                // The end-of-stream exception thrown here is caught by the surrounding catch and
                // wrapped again, so it ends up as the inner exception of "Can not read byte".
                if (result == -1) {
                    throw new BitSerializationException("End of the Stream was reached");
                }

                return (byte) result;
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not read byte");
            }
        }

        public static byte[] ReadByteArray(Stream stream, int size) {
            var result = new byte[size];
            try {
                var offset = 0;
                // Stream.Read may return fewer bytes than asked, so this loops; e.g. size 8 can
                // arrive as 5 then 3, while a return of 0 means the stream ended early.
                while (offset < size) {
                    var read = stream.Read(result, offset, size - offset);
                    if (read <= 0) {
                        throw new BitSerializationException("End of the Stream was reached");
                    }
                    offset += read;
                }
            } catch (Exception e) {
                throw new BitSerializationException(e, "Can not read byte array");
            }

            return result;
        }

        public void WriteByte(byte value) {
            WriteByte(Stream, value);
        }

        public void WriteByteArray(byte[] value) {
            WriteByteArray(Stream, value);
        }

        public byte ReadByte() {
            return ReadByte(Stream);
        }

        public byte[] ReadByteArray(int size) {
            return ReadByteArray(Stream, size);
        }
    }
}
