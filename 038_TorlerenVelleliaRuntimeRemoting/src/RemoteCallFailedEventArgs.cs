using System;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Provides data for the <see cref="RemoteObject.RemoteCallFailed"/> event.
	/// </summary>
	[Serializable()]
	public class RemoteCallFailedEventArgs : EventArgs
	{
		private string remoteTypeName;
		private string remoteMethodName;
		private Exception exception;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteCallFailedEventArgs"/> with the
		/// specified remote type name, method name and exception.
		/// </summary>
		/// <param name="remoteTypeName">A <see cref="string"/> representing the remote type name.</param>
		/// <param name="remoteMethodName">A <see cref="string"/> representing the remote method name.</param>
		/// <param name="exception">An <see cref="Exception"/> representing the remote call exception.</param>
		public RemoteCallFailedEventArgs(string remoteTypeName, string remoteMethodName, Exception exception)
		{
			#region Input Validation

			// Null and empty names are rejected, so event handlers can always show which remote
			// type and method failed.
			if (remoteTypeName == null)
			{
				throw new ArgumentNullException("remoteTypeName");
			}

			if (remoteTypeName.Length == 0)
			{
				throw new ArgumentEmptyStringException("remoteTypeName");
			}

			if (remoteMethodName == null)
			{
				throw new ArgumentNullException("remoteMethodName");
			}

			if (remoteMethodName.Length == 0)
			{
				throw new ArgumentEmptyStringException("remoteMethodName");
			}

			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}

			#endregion

			this.remoteTypeName = remoteTypeName;
			this.remoteMethodName = remoteMethodName;
			this.exception = exception;
		}

		/// <summary>
		/// Gets a <see cref="string"/> representing the remote type name.
		/// </summary>
		public string RemoteTypeName
		{
			get { return remoteTypeName; }
		}

		/// <summary>
		/// Gets a <see cref="string"/> representing the remote method name.
		/// </summary>
		public string RemoteMethodName
		{
			get { return remoteMethodName; }
		}

		/// <summary>
		/// Gets an <see cref="Exception"/> representing the remote call exception.
		/// </summary>
		public Exception Exception
		{
			get { return exception; }
		}
	}
}
