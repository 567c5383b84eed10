/*
 * Defines the exception that the constraint items throw for invalid settings, such as inverted
 * bounds or zero precision.
 */
using System;

namespace Add.DevTypeRef.ConstraintParser
{
  public class ConstraintException : Exception
  {
    public ConstraintException()
      : base()
    {
    }

    public ConstraintException(string message)
      : base(message)
    {
    }

    public ConstraintException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
