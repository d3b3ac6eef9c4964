using System;
using System.Runtime.Serialization;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// The exception that is thrown when a connection cannot be established or is lost.
	/// </summary>
	[Serializable]
	public class ConnectionFailedException : RemotingException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
		/// </summary>
		public ConnectionFailedException() : base("A connection was not able to be established.")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionFailedException"/> class with
		/// a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ConnectionFailedException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionFailedException"/> class with a specified
		/// error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ConnectionFailedException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionFailedException"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected ConnectionFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
