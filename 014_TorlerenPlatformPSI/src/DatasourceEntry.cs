using System.Collections.Generic;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// DatasourceEntry is a helper class that will store a datasource 
	/// and the list of sessions subscribing to connectivity events
	/// </summary>
	public class DatasourceEntry
	{
		/// <summary>
		/// Lock shared with the owner of this entry; it is taken while the session list is
		/// iterated, so attach and detach callers must hold the same lock.
		/// </summary>
		private object _outerSync;
		private string _datasourceName;
		private short _priority;
		private int _datasourceHash;
		private IDatasource _datasourceObject;
		private IList<ISession> _sessions;

		/// <summary>
		/// Initialising Constructor
		/// </summary>
		/// <param name="outerSync">Sync object to be locked when iterating the sessions list</param>
		/// <param name="datasourceName">Name of the datasource object</param>
		/// <param name="priority">Priority of the datasource object</param>
		/// <param name="datasourceHash">Hash value of the datasource</param>
		/// <param name="datasourceObject">Datasource object</param>
		public DatasourceEntry(object outerSync, string datasourceName, short priority, int datasourceHash, IDatasource datasourceObject)
		{
			this._outerSync = outerSync;
			this._datasourceName = datasourceName;
			this._priority = priority;
			this._datasourceHash = datasourceHash;
			this._datasourceObject = datasourceObject;
			this._sessions = new List<ISession>();

			// The datasource keeps a reference to this entry through the handler, and nothing here
			// unsubscribes it, so the entry lives as long as the datasource does.
			this._datasourceObject.OnStatusChanged += DatasourceOnStatusChanged;
		}

		/// <summary>
		/// Attach the session that has subscribed for datasource changes
		/// </summary>
		/// <param name="session">Session that has susbcribed for datasource changes</param>
		public void AttachSession(Torleren.Platform.Net.Session.ISession session)
		{
			// Null and duplicate sessions are ignored, so a session receives each status change at
			// most once.
			if ((null != session) && !this._sessions.Contains(session))
			{
				this._sessions.Add(session);
			}
		}

		/// <summary>
		/// Dettach session from requesting datasource change information
		/// </summary>
		/// <param name="session">Session that no longer requires datasource change information</param>
		public void DettachSession(Torleren.Platform.Net.Session.ISession session)
		{
			// Does not take _outerSync itself; the caller is expected to hold it so removal does
			// not race the broadcast loop.
			if ((null != session) && this._sessions.Contains(session))
			{
				this._sessions.Remove(session);
			}
		}

		/// <summary>
		/// On datasource status change broadcast messages to all sessions that have subscribed for changes on this datasource
		/// </summary>
		/// <param name="sender">Datasource that has sent the notification message</param>
		/// <param name="e">Event arguments containing details such as the datasource online status and priority</param>
		private void DatasourceOnStatusChanged(object sender, StatusChangedEventArgs e)
		{
			// One message is built and shared by every session in the broadcast.
			DatasourceStatusMessage msg = new DatasourceStatusMessage(_datasourceName, _datasourceHash, e.Online, e.Priority, PeerDataSourceState.Uninitialized);
			lock (_outerSync)
			{
				foreach (ISession session in _sessions)
				{
					try
					{
						// A failing session is logged and skipped so the other sessions still get
						// the status change; exceptions other than SessionException escape and
						// stop the loop.
						session.Send(msg);
					}
					catch (SessionException ex)
					{
						Logger.Write(ex.Message, 0, System.Diagnostics.TraceEventType.Error, Category.System);
					}
				}
			}
		}
	}
}
