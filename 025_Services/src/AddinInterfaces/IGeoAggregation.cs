/*
 * An exception for aggregation failures, with the four usual constructors passing straight to
 * Exception; the SerializationInfo one restores an instance when a serialized copy is read back.
 */
using System;

namespace Add.Interfaces
{
    /// <summary>
    /// исключение, возникающее при ошибке агрегирования
    /// </summary>
    [Serializable]
    public class AggregationException : Exception
    {
        public AggregationException() { }

        public AggregationException(string message) : base(message) { }

        public AggregationException(string message, Exception ex) : base (message, ex) { }

        public AggregationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
