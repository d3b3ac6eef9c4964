using System;
using System.Collections;
using System.Text;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// The kind of a message, from the least to the most severe.
	/// </summary>
	public enum MessageType
	{
		Normal,
		Information,
		Caution,
		Warning,
		Error,
		ValidateError
	}

	/// <summary>
	/// Messages for a user, with the most severe type among them.
	/// </summary>
	[Serializable]
	public class MessageDescriptor
	{
		readonly StringBuilder message = new StringBuilder();

		public MessageDescriptor() { }

		public MessageDescriptor(string message, MessageType messageType)
		{
			Merge(message, messageType);
		}

		/// <summary>
		/// Gets the messages, one a line.
		/// </summary>
		public string Message { get { return message.ToString(); } }

		public MessageType MessageType { get; protected set; }

		/// <summary>
		/// Adds a message; the type becomes the more severe of the two.
		/// </summary>
		public void Merge(string text, MessageType messageType)
		{
			if (!string.IsNullOrEmpty(text))
			{
				if (message.Length > 0)
				{
					message.AppendLine();
				}
				message.Append(text);
			}
			if (messageType > MessageType)
			{
				MessageType = messageType;
			}
		}

		public void Merge(MessageDescriptor other)
		{
			Merge(other.Message, other.MessageType);
		}

		protected void ClearMessages()
		{
			message.Length = 0;
			MessageType = MessageType.Normal;
		}
	}

	/// <summary>
	/// Messages with data that a user is asked to confirm: field descriptors by name and a value
	/// for each.
	/// </summary>
	[Serializable]
	public class MessageDataDescriptor : MessageDescriptor
	{
		readonly Hashtable fieldDescriptors = new Hashtable();
		readonly Hashtable values = new Hashtable();

		/// <summary>
		/// Gets the descriptors of the data's fields by name.
		/// </summary>
		public IDictionary FieldDescriptors { get { return fieldDescriptors; } }

		/// <summary>
		/// Gets or sets the value of a field.
		/// </summary>
		public object this[string name]
		{
			get { return values[name]; }
			set { values[name] = value; }
		}

		/// <summary>
		/// Gets or sets whether the user must confirm the data before the request goes on.
		/// </summary>
		public bool InteractionRequired { get; set; }

		/// <summary>
		/// Adds a field and its value.
		/// </summary>
		public void Add(FieldDescriptor descriptor, object value)
		{
			fieldDescriptors[descriptor.Name] = descriptor;
			values[descriptor.Name] = value;
		}

		public bool IsEmpty()
		{
			return Message.Length == 0 && fieldDescriptors.Count == 0;
		}

		/// <summary>
		/// Drops the messages and the data.
		/// </summary>
		public void ClearData()
		{
			ClearMessages();
			fieldDescriptors.Clear();
			values.Clear();
			InteractionRequired = false;
		}
	}
}
