using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Add.Interfaces.Windows
{
    /// <summary>
    /// Serializable so the exception can be rebuilt after crossing a serialization boundary. The
    /// format constructors use the invariant culture, so numbers in messages read the same on every
    /// machine.
    /// </summary>
    [Serializable]
    public class StateManagerException : Exception
    {
        #region Serialization

        /// <summary>
        /// Needed by the exception serialization pattern; it restores the message and inner
        /// exception from the stored info.
        /// </summary>
        protected StateManagerException(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        {
            
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StateManagerException"/> class.
        /// </summary>
        public StateManagerException(string message)
            : base(message)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateManagerException"/> class.
        /// </summary>
        public StateManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateManagerException"/> class.
        /// </summary>
        public StateManagerException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateManagerException"/> class.
        /// </summary>
        public StateManagerException(
            Exception innerException, 
            string format, 
            params object[] args)
            : base(
                string.Format(CultureInfo.InvariantCulture, format, args),
                innerException)
        {
            
        }
        
        #endregion
    }
}
