using System;
using System.Collections;
using System.Xml;

#pragma warning disable 1591

namespace Torleren.Common.UpgradeServices
{
	/// <summary>
	/// Collection of UpgradeMessages.
	/// </summary>
	[Serializable]
	public sealed class UpgradeMessageCollection : CollectionBase
	{
		// XML tokens used when reading from and writing to XML.
		const string rootElementName = "UpgradeMessages";
		const string upgradeMessageElementName = "UpgradeMessage";
		const string messageLevelAttributeName = "messageLevel";
		const string messageAttributeName = "message";
		const string exceptionElementName = "Exception";
		const string exceptionTypeAttributeName = "type";
		const string exceptionMessageAttributeName = "message";
		const string exceptionStackTraceElementName = "StackTrace";

		/// <summary>
		/// Indexer to get a message from the collection.
		/// </summary>
		public UpgradeMessage this[int index]
		{
			get { return (UpgradeMessage)(List[index]); }
		}

		/// <summary>
		/// Add a message to the collection.
		/// </summary>
		public UpgradeMessage Add(UpgradeMessageLevel messageLevel, string format, params object[] messageArgs)
		{
			UpgradeMessage message = new UpgradeMessage(messageLevel, format, messageArgs);

			Add(message);

			return message;
		}
		
		/// <summary>
		/// Add a message to the collection.
		/// </summary>
		public UpgradeMessage Add(UpgradeMessageLevel messageLevel, string message)
		{
			UpgradeMessage msg = new UpgradeMessage(messageLevel, message);

			Add(msg);

			return msg;
		}


		/// <summary>
		/// Add a message to the collection.
		/// </summary>
		public UpgradeMessage Add(Exception exception, string format, params object[] messageArgs)
		{
			UpgradeMessage message = new UpgradeMessage(exception, format, messageArgs);

			Add(message);

			return message;
		}
		
		/// <summary>
		/// Add a message to the collection.
		/// </summary>
		public UpgradeMessage Add(Exception exception, string message)
		{
			UpgradeMessage msg = new UpgradeMessage(exception, message);

			Add(msg);

			return msg;
		}


		/// <summary>
		/// Add a UpgradeMessage to the collection.
		/// </summary>
		public void Add(UpgradeMessage upgradeMessage)
		{
			ArgumentCheck.IsNotNull(upgradeMessage, "upgradeMessage");

			// Messages are kept in insertion order. Since clearing and removing are blocked, the
			// collection only grows.
			List.Add(upgradeMessage);
		}

		/// <summary>
		/// Copy all members of the collection to the specified array, starting at the specified index
		/// </summary>
		public void CopyTo(UpgradeMessage[] upgradeMessages, int index)
		{
			((ICollection)this).CopyTo((Array)upgradeMessages, index);
		}

		/// <summary>
		/// Does the collection contain the specified UpgradeMessage.
		/// </summary>
		public bool Contains(UpgradeMessage upgradeMessage)
		{
			return ((IList)this).Contains(upgradeMessage);
		}

		/// <summary>
		/// Get the index in the collection of the specified UpgradeMessage.
		/// </summary>
		public int IndexOf(UpgradeMessage upgradeMessage)
		{
			return ((IList)this).IndexOf(upgradeMessage);
		}


		/// <summary>
		/// Does the collection contain a messages at or above the specified level.
		/// </summary>
		public bool Contains(UpgradeMessageLevel messageLevel)
		{
			foreach(UpgradeMessage message in this)
			{
				// A smaller level value counts as a higher level. A message matches when its level
				// is numerically less than or equal to messageLevel.
				if( message.MessageLevel <= messageLevel )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Save the collection of messages to the specified XML file. Any existing
		/// messages in the file will be overwritten.
		/// </summary>
		public void SaveToXml(string fileName)
		{
			ArgumentCheck.IsNotNullOrEmpty(fileName, "fileName");

			// An existing file is overwritten, and the file is written as UTF-8.
			XmlTextWriter xmlWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;

			try
			{
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement(rootElementName);
				
				foreach(UpgradeMessage upgradeMessage in this)
				{
					xmlWriter.WriteStartElement(upgradeMessageElementName);
					// The level is written by its enum name.
					xmlWriter.WriteAttributeString(messageLevelAttributeName, upgradeMessage.MessageLevel.ToString());
					xmlWriter.WriteAttributeString(messageAttributeName, upgradeMessage.Message);
					writeExceptionToXml(upgradeMessage.Exception, xmlWriter);
					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
			}
			finally
			{
				// The file is always closed. If writing fails, the file may be left holding
				// partial XML.
				xmlWriter.Close();
			}
		}

		/// <summary>
		/// Returns a string representation of all the messages in the collection.
		/// </summary>
		public override string ToString()
		{
			string text = (Count > 0) ? "Upgrade messages (" + Count + " messages):" : "No upgrade messages";

			for(int i = 0; i < Count; i++)
			{
				UpgradeMessage upgradeMessage = this[i];
				text += Environment.NewLine + upgradeMessage;
			}

			return text;
		}

		/// <summary>
		/// Clearing the collection is not allowed.
		/// </summary>
		protected override void OnClear()
		{
			// CollectionBase calls OnClear before clearing, so throwing here blocks Clear.
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Removing individual messages is not allowed.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			// CollectionBase calls OnRemove before removing, so Remove and RemoveAt throw and the
			// list is left unchanged.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Write the specified exceptions XML representation to the specified XmlWriter. Any
		/// InnerExceptions of the specified exception will also be written to the XmlWriter.
		/// </summary>
		static void writeExceptionToXml(Exception exception, System.Xml.XmlWriter writer)
		{
			// A null exception writes nothing. This also ends the recursion down the
			// InnerException chain.
			if (exception != null)
			{
				// We write out: <Exception type="ExceptionType" message="ExceptionMessage"><StackTrace>StackTrace</StackTrace></Exception>
				writer.WriteStartElement(exceptionElementName);
				writer.WriteAttributeString(exceptionTypeAttributeName, exception.GetType().FullName);
				writer.WriteAttributeString(exceptionMessageAttributeName, exception.Message);
				// The stack trace is wrapped in newlines. An exception that was never thrown has a
				// null StackTrace, leaving only the two newlines.
				writer.WriteElementString(exceptionStackTraceElementName, Environment.NewLine + exception.StackTrace + Environment.NewLine);
				
				// Write the InnerException now, if there is one.
				writeExceptionToXml(exception.InnerException, writer);

				// The element is closed after the inner exception has been written, so each inner
				// exception is nested inside its outer Exception element.
				writer.WriteEndElement();
			}
		}
	}
}


#pragma warning restore 1591
