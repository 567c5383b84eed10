/*
 * Defines the exceptions raised for block transfer failures. The base type adds constructors that
 * build the message from a composite format string using the invariant culture. The block-size
 * type passes through to those constructors and adds one that reports an APDU size larger than the
 * maximum block size.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Add.BlockTransferCore
{
    [Serializable]
    public class BlockTransferException : Exception
    {
        public BlockTransferException()
        {
        }

        public BlockTransferException(string message) : base(message)
        {
        }

        public BlockTransferException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Formatting with the invariant culture keeps numbers in args the same on every machine;
        /// placeholders beyond the supplied args make string.Format throw FormatException.
        /// </summary>
        public BlockTransferException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
        public BlockTransferException(Exception innerException, string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute needs.
        /// </summary>
        protected BlockTransferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class BlockTransferBlockSizeException: BlockTransferException
    {
        public BlockTransferBlockSizeException()
            : base("Block size too small")
        {
        }

        /// <summary>
        /// The message prints apduSize first, so (512, 600) gives "Block size too small (600 &gt;
        /// 512)".
        /// </summary>
        public BlockTransferBlockSizeException(int maxBlockSize, int apduSize)
            : base("Block size too small ({1} > {0})", maxBlockSize, apduSize)
        {
        }

        public BlockTransferBlockSizeException(string message) : base(message)
        {
        }

        public BlockTransferBlockSizeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public BlockTransferBlockSizeException(string format, params object[] args)
            : base(format, args)
        {
        }
        public BlockTransferBlockSizeException(Exception innerException, string format, params object[] args)
            : base(innerException, format, args)
        {
        }

        protected BlockTransferBlockSizeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
