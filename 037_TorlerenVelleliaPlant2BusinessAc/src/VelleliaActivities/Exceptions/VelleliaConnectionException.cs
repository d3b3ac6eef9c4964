using System;
using System.Runtime.Serialization;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities.Exceptions
{
	/// <summary>
	///	Custom exception for passing on the exception on connection or login failure
	/// </summary>
	[Serializable]
	public class VelleliaConnectionException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public VelleliaConnectionException() {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">message for inheriting exception</param>
		/// <param name="innerException">inherit from the base exception</param>
		public VelleliaConnectionException(string message, Exception innerException)
			: base(message, innerException) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		public VelleliaConnectionException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Error message</param>
		public VelleliaConnectionException(string message)
			: base(message) { }

		/// <summary>
		/// Checks if the exception thrown is an exception that indicates lost connectivity with the Vellelia web services.
		/// Necessary because exceptions thrown by the Web Proxy are annoyingly more complicated than the original exception thrown by Vellelia.
		/// </summary>
		/// <param name="ex">the exception to check</param>
		/// <returns>true if the exception thrown indicates lost connectivity with the Vellelia web services</returns>
		public static bool IsConnectionException(Exception ex)
		{
			// Only a WebException that wraps a SocketException counts as lost connectivity; other
			// web errors, such as HTTP error responses, return false.
			if((ex is System.Net.WebException) && (ex.InnerException is System.Net.Sockets.SocketException))
			{
				return true;
			}
			return false;
		}
	}
}
