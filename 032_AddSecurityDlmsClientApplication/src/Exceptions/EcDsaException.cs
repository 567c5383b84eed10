/*
 * Exception whose message comes from string.Format over a template and arguments, optionally
 * wrapping an inner exception; unmatched placeholders make construction throw FormatException.
 */
using System;

namespace Add.Security.Dlms.ClientApplicationLayer.Exceptions
{
    public class EcDsaException : Exception
    {
        public EcDsaException(string message, params object[] args)
            : base(string.Format(message, args))
        { 
        }

        public EcDsaException(Exception inner, string message, params object[] args)
            : base(string.Format(message, args), inner)
        {
        }
    }
}
