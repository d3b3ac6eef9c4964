using System.Collections.Generic;
using Torleren.Platform.Collections;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
	public class TagSessionsHolder
	{
		private KeyNotFoundNullReturnDictionary<long, TagSessions> _tagToSessionsMap;

		public TagSessionsHolder()
		{
			this._tagToSessionsMap = new KeyNotFoundNullReturnDictionary<long, TagSessions>();
		}

		/// <summary>
		/// Subscribe for the tag property changed event fired when the data status of the tag is changed
		/// </summary>
		/// <param name="tagEntry">The TagEntry will contain all of the data pertinent to a tag</param>
		/// <param name="session">The subscribing session object</param>
		public void Update(TagEntry tagEntry, ISession session)
		{
			// An entry whose tag is unresolved is skipped, since there is no tag to listen on.
			if (null == tagEntry || null == tagEntry.TagObject || null == session)
				return;

			// The indexer returns null for a missing hash, which is how the first session for a
			// tag creates its TagSessions.
			TagSessions tagSessions = _tagToSessionsMap[tagEntry.TagHash];
			if (null == tagSessions)
			{
				tagSessions = new TagSessions(tagEntry.TagHash, tagEntry.TagObject);
				this._tagToSessionsMap[tagEntry.TagHash] = tagSessions;
			}

			tagSessions.AttachSessionToTag(session);
		}

		public void RemoveReferenceToSession(ISession session)
		{
			if (null == session)
				return;

			// The session is detached from every tag, and TagSessions objects left with no
			// sessions stay in the map.
			foreach (KeyValuePair<long, TagSessions> pair in this._tagToSessionsMap)
			{
				pair.Value.DettachSessionFromTag(session);
			}
		}

		public void RemoveTag(long tagHash)
		{
			TagSessions tagSessions = _tagToSessionsMap[tagHash];
			if (null != tagSessions)
			{
				// The tag event is unhooked before the entry is dropped, so the tag holds no
				// reference to the removed TagSessions.
				tagSessions.RemoveTag();
				this._tagToSessionsMap.Remove(tagHash);
			}
		}
	}
}
