using System;
using System.Collections.Generic;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Tracks the sessions that want property change notices for one tag and forwards each change
	/// to them.
	/// </summary>
	public class TagSessions
	{
		private readonly long _tagHash;
		private readonly ITag _tag;

		private IList<ISession> _sessions;
		private readonly object _sync = new object();

		/// <summary>
		/// Initialising constructor
		/// </summary>
		/// <param name="tagHash">The tag hash value</param>
		/// <param name="tag">The tag object</param>
		public TagSessions(long tagHash, ITag tag)
		{
			this._tagHash = tagHash;
			this._tag = tag;
			// The subscription is made here and removed only by RemoveTag.
			this._tag.OnPropertyChanged += new EventHandler<PropertyChangedEventArgs>(TagOnPropertyChanged);
			this._sessions = new List<ISession>();
		}

		void TagOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Sending happens under _sync, so attach and detach wait while a broadcast is in
			// progress.
			lock (this._sync)
			{
				foreach (ISession session in this._sessions)
				{
					// The message carries only the tag hash and property id; clients read the new
					// values with a separate request.
					TagPropertyChangedMessage msg = new TagPropertyChangedMessage(_tagHash, e.PropertyId);

					try
					{
						session.Send(msg); 
					}
					catch (SessionException ex)
					{
						Logger.Write(ex.Message, 0, System.Diagnostics.TraceEventType.Error, Category.System);
					}
				}
			}
		}

		/// <summary>
		/// Subscribe for the tag property changed event fired when the data status of the tag is changed
		/// </summary>
		/// <param name="session">The subscribing session object</param>
		public void AttachSessionToTag(ISession session)
		{
			if (null == session)
				return;

			lock (this._sync)
			{
				if (!this._sessions.Contains(session))
				{
					this._sessions.Add(session);
				}
			}
		}

		/// <summary>
		/// Unsubscribe from the tag property changed event indicating that the session wishes to not
		/// receieve any more data status notifications for that tag
		/// </summary>
		/// <param name="session">The subscribing session object</param>
		public void DettachSessionFromTag(ISession session)
		{
			if (null == session)
				return;

			lock (this._sync)
			{
				if (this._sessions.Contains(session))
				{
					this._sessions.Remove(session);
				}
			}
		}

		public void RemoveTag()
		{
			// A new delegate instance still unsubscribes, because delegates compare equal by
			// target and method.
			this._tag.OnPropertyChanged -= new EventHandler<PropertyChangedEventArgs>(this.TagOnPropertyChanged);
		}
	}
}
