using System;

namespace Torleren.Common
{
	/// <summary>
	/// Provide an event arg for a message received event.
	/// </summary>
	[Serializable]
	public class MessageReceivedEventArgs : EventArgs
	{
		private readonly DiagnosticMessage diagnosticMessage;

		/// <summary>
		/// Construct a full message received.
		/// </summary>
		public MessageReceivedEventArgs(DiagnosticMessage diagnosticMessage)
		{
			// The diagnostic message is required, so the property never returns null.
			if (diagnosticMessage == null)
				throw new ArgumentNullException("diagnosticMessage");
			else
				this.diagnosticMessage = diagnosticMessage;
		}

		/// <summary>
		/// Gets the received diagnostic message.
		/// </summary>
		public DiagnosticMessage DiagnosticMessage
		{
            // Always set by the constructor and never null.
            get { return diagnosticMessage; }
		}
	}
}
