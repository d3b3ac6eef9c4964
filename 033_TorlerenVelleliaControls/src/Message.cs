/*
 * Immutable record of a message's type, heading and details, all fixed in the constructor and
 * exposed through read-only properties, with no checks on the text passed in.
 */
#region Imported Namespaces

using System.Drawing.Drawing2D;

#endregion

namespace Torleren.Vellelia.Controls
{
	public sealed class Message
	{
		public Message(MessageType messageType,
			string heading,
			string details)
		{
			this.messageType = messageType;
			this.heading = heading;
			this.details = details;
		}

		public MessageType MessageType
		{
			get { return this.messageType;}
		}

		public string Heading
		{
			get { return this.heading;}
		}

		public string Details
		{
			get { return this.details;}
		}

		#region Fields
		
		string heading;
		string details;
		MessageType messageType;

		#endregion
	}
}
