/*
 * Exception raised when an application association fails, optionally carrying the association
 * status at the moment of failure.
 */
using System;
using System.Runtime.Serialization;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	[Serializable]
	public class ApplicationAssociationException : Exception
	{
		private ApplicationAssociationStatus _state;

		/// <summary>Состояние при возникновении исключения</summary>
		public ApplicationAssociationStatus State { get { return _state; } set { _state = value; } }

		/// <summary>
		/// Formats the message with string.Format, so braces in the message must match the args;
		/// State keeps its default value in this overload.
		/// </summary>
		public ApplicationAssociationException(string message, params object[] args) : base(string.Format(message, args)) { }

		public ApplicationAssociationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected ApplicationAssociationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Formats the message the same way and also records the status for the handler to inspect.
		/// </summary>
		public ApplicationAssociationException(ApplicationAssociationStatus state, string message, params object[] args) : base(string.Format(message, args))
		{
			_state = state;
		}

		public ApplicationAssociationException(Exception innerException, ApplicationAssociationStatus state, string message, params object[] args) : base(string.Format(message, args), innerException)
		{
			_state = state;
		}
	}
}
