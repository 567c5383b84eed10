/*
 * Reader for the compact format, where the root object's type comes from T instead of the stream
 * and no type tag or name comes before its fields; nested IBitSerializable values are refused.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    internal class BitReaderCompact<T> : BitReaderDefault where T: IBitSerializable, new() {
        public BitReaderCompact(Stream stream) : base(stream) {}

        internal T ReadIBitSerializableInternal() {
            var result = new T();

            // если поток закончился, то считываем уже созданное "пустое" значение
            if (StreamHelper.Stream.Length - StreamHelper.Stream.Position == 0)
                return result;

            try {
                // The object reads its fields through a fresh reader over the same stream;
                // failures other than BitSerializationException are wrapped.
                result.Read(new BitReaderCompact<T>(StreamHelper.Stream));
            } catch (BitSerializationException) {
                throw;
            } catch (Exception e) {
                throw new BitSerializationException(e, "External deserialize error.");
            }

            return result;
        }


        public override object ReadIBitSerializable() {
            throw new BitSerializationException("Compact version not support nested IBitSerializable values");
        }
    }
}
