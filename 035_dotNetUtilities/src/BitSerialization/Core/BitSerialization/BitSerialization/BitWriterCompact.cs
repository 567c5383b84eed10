/*
 * Writer for the compact format: the root object writes its fields through a writer on the same
 * stream with no tag or type name, and nested IBitSerializable values throw.
 */
using System;
using System.IO;

namespace Add.Utilities.Serializers {
    internal class BitWriterCompact : BitWriterDefault {
        public BitWriterCompact(Stream stream) : base(stream) {
        }

        internal void WriteInternal(IBitSerializable value) {
            try {
                value.Write(new BitWriterCompact(StreamHelper.Stream));
            } catch (BitSerializationException) {
                throw;
            } catch (Exception e) {
                throw new BitSerializationException(e, "External serialize error");
            }
        }
        
        public override void Write(IBitSerializable value) {
            throw new BitSerializationException("Compact version not support nested IBitSerializable values");
        }
    }
}
