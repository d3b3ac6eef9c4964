using System;
using Torleren.Platform.Transport;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Class to perform server side reconciliation of tag browse entries
    /// A reconciler class must be used per-DA session.
    /// </summary>
    public class TagBrowseReconciler
    {

        /// <summary>
        /// Constructor for a Tag Browse Reconciler, must pass valid Sort Order
        /// </summary>
        /// <param name="sortOrder">SortOrder, use an empty string or null string if not sorted</param>
        public TagBrowseReconciler(string sortOrder)
        {
            // The sort expression is built once. A null or empty order still receives the default
            // sort key.
            _sortOrder = TagBrowseHelper.BuildSortOrderExpr(sortOrder);
            _datasourceInfos = new Dictionary<string, DataSourceInfo>();
            _datasourceCounts = new Dictionary<string, int>();
            _tagBrowseEntries = new List<TagBrowseEntry>();
            _tagBrowseEntriesNames = new Dictionary<string, int>();
            _expectedTotal = 0;
            // Both indexes start before the first entry, so no entry counts as reconciled or
            // readable until NextBatchComplete runs.
            _curIndex = TagBrowseSession.InitIndex;
            _lastReconciledIndex = TagBrowseSession.InitIndex;
            _activeSessions = 0;
            _completedSessions = 0;
        }

        /// <summary>
        /// Expected number of tags that this browse operation will return.
        /// </summary>
        /// <returns>Total tags for this browse operation</returns>
        public int ExpectedTotal
        {
            get { return _expectedTotal; }
        }

        /// <summary>
        /// Current number of tags for this browse operation. The reconciler receives tags from each cluster, the tags call
        /// 'AddEntries' are sorted briefly. This value includes any 'Previous' tags that the user has browsed back to.
        /// </summary>
        /// <returns>Current Total tags for this browse operation</returns>
        public int CurrentTotal
        {
            get { return _tagBrowseEntries.Count; }
        }

        /// <summary>
        /// Return a list of counts added to the reconciler through calls to 'AddDataSource'
        /// The same IO server is returned from all clusters
        /// Each tuple is made up of a DataSourceInfo for the datasource and the number of tags on that IOServer
        /// </summary>
        /// <returns></returns>
        public List<Tuple<DataSourceInfo, int>> Counts
        {
            get
            {
                List<Tuple<DataSourceInfo, int>> result = new List<Tuple<DataSourceInfo, int>>();
                foreach (KeyValuePair<string, int> countVal in _datasourceCounts)
                {
                    result.Add(new Tuple<DataSourceInfo, int>(_datasourceInfos[countVal.Key], countVal.Value));
                }
                return result;
            }
        }

        /// <summary>
        /// Adds the counts that each datasource is browsing for
        /// </summary>
        /// <param name="data">Tuple of datasource name and the count</param>
        /// <param name="clusterName">the cluster name the datasource is on, to prevent conflicts</param>
        /// <returns></returns>
        public TagBrowseError AddDataSource(Tuple<DataSourceInfo, int> data, string clusterName)
        {
            // Keys are lower-cased and, for remote results, prefixed with the cluster name. This
            // uses the same "cluster.name" scheme as AddEntries, so the same IO server on
            // different clusters stays separate.
            string datasourceName = data.Item1.DatasourceName.ToLower();
            if (clusterName != string.Empty)
            {
                datasourceName = clusterName.ToLower() + '.' + datasourceName;
            }

            DataSourceInfo oldInfo;
            _datasourceInfos.TryGetValue(datasourceName, out oldInfo);
            // A repeat report from the same datasource key replaces the earlier one only when it
            // is better. Otherwise its count is ignored, so duplicates are not double-counted.
            if (DataSourceInfoIsBetter(oldInfo, data.Item1))
            {
                _datasourceInfos[datasourceName] = data.Item1;
                _datasourceCounts[datasourceName] = data.Item2;

                //Sum up the total expected tags
                _expectedTotal = 0;
                // The total is recomputed from every stored count rather than adjusted, because a
                // replaced datasource's old count has to drop out.
                foreach (int count in _datasourceCounts.Values)
                {
                    _expectedTotal += count;
                }
            }

            return TagBrowseError.NoError;
        }

        /// <summary>
        /// Adds a list of tag browse entries to the process list
        /// This is the incomming reconciliation
        /// </summary>
        /// <param name="tagBrowseEntries">list of entries to add</param>
        /// <param name="clusterName">Empty string for local processing, cluster name string for remote processing</param>
        /// <returns>TagBrowseError.NoError</returns>
        public TagBrowseError AddEntries(IList<TagBrowseEntry> tagBrowseEntries, string clusterName, bool lastBatch)
        {
            TagBrowseError err = TagBrowseError.NoError;

            // This is counted before the entries are processed. AllEntriesReceived can become true
            // only after SetActiveSessions has set a matching total.
            if (lastBatch)
            {
                _completedSessions++;
            }

            foreach (TagBrowseEntry tagBrowseEntry in tagBrowseEntries)
            {
                //First, lets reconcile the datasource name!
                string lowerDataSourceName = tagBrowseEntry.DatasourceName.ToLower();
                // Tag and datasource names are lower-cased and, for remote clusters, given a
                // cluster prefix. Duplicate detection and datasource lookup are therefore
                // case-insensitive per cluster.
                string lowerTagName = tagBrowseEntry.TagName.ToLower();
                if (clusterName != string.Empty)
                {
                    tagBrowseEntry.DatasourceName = clusterName.ToLower() + '.' + lowerDataSourceName;
                    tagBrowseEntry.TagName = clusterName.ToLower() + '.' + lowerTagName;
                }
                else
                {
                    tagBrowseEntry.DatasourceName = lowerDataSourceName;
                    tagBrowseEntry.TagName = lowerTagName;
                }

                int existingTagIdx;
                if (_tagBrowseEntriesNames.TryGetValue(tagBrowseEntry.TagName, out existingTagIdx))
                {
                    // Entries up to _lastReconciledIndex are sorted and may already be handed out,
                    // so a duplicate there is only reported, never replaced.
                    if (existingTagIdx <= _lastReconciledIndex)
                    {
                        err = TagBrowseError.InconsistentIOServerConfiguration;
                    }
                    else
                    {
                        // check if this new tag overrides the other
                        var currentTagBrowseEntry = _tagBrowseEntries.ElementAt(existingTagIdx);
                        DataSourceInfo currentIOServerInfo, newIOServerInfo;
                        _datasourceInfos.TryGetValue(currentTagBrowseEntry.DatasourceName, out currentIOServerInfo);
                        _datasourceInfos.TryGetValue(tagBrowseEntry.DatasourceName, out newIOServerInfo);
                        // different IOServer has the same tag
                        if (currentIOServerInfo != newIOServerInfo)
                        {
                            err = TagBrowseError.InconsistentIOServerConfiguration;
                        }
                        // In the unreconciled region, the entry from the better datasource
                        // replaces the existing one in place, so its index in the name map stays
                        // valid.
                        if (DataSourceInfoIsBetter(currentIOServerInfo, newIOServerInfo))
                        {
                            _tagBrowseEntries[existingTagIdx] = tagBrowseEntry;
                        }
                    }
                }
                else
                {
                    _tagBrowseEntries.Add(tagBrowseEntry);
                    // The name map stores list positions. It must be rebuilt whenever the list is
                    // reordered or shrunk; NextBatchComplete and GetNextBatch do this.
                    _tagBrowseEntriesNames[tagBrowseEntry.TagName] = _tagBrowseEntries.Count-1;
                }
            }

            return err;
        }
        

        /// <summary>
        /// Get first tag
        /// </summary>
        /// <returns>TagBrowseError.NoError, TagBrowseError.ReadPastTheLast or TagBrowseError.Pending</returns>
        public TagBrowseError First()
        {
            int firstIndex = TagBrowseSession.FirstIndex;
            // Only reconciled entries are readable. Before any NextBatchComplete there are none,
            // and the result is Pending until every session has finished.
            if (firstIndex > _lastReconciledIndex)
            {
                return (AllEntriesReceived) ? TagBrowseError.ReadPastTheLast : TagBrowseError.Pending;
            }
            _curIndex = firstIndex;
            return TagBrowseError.NoError;
        }

        /// <summary>
        /// Get next tag
        /// </summary>
        /// <returns>TagBrowseError.NoError, TagBrowseError.ReadPastTheLast or TagBrowseError.Pending</returns>
        public TagBrowseError Next()
        {
            if (_curIndex == TagBrowseSession.InitIndex)
            {
                return TagBrowseError.ReadBeforeTheFirst;
            }
            int nextIdx = _curIndex + 1;
            if (nextIdx > _lastReconciledIndex)
            {
                // The call returns Pending while other sessions may still add entries that would
                // sort earlier, and ReadPastTheLast once all sessions are done.
                return (AllEntriesReceived) ? TagBrowseError.ReadPastTheLast : TagBrowseError.Pending; ;
            }
            _curIndex = nextIdx;
            return TagBrowseError.NoError;
        }

        /// <summary>
        /// Get previous tag
        /// </summary>
        /// <returns>TagBrowseError.NoError, TagBrowseError.ReadBeforeTheFirst</returns>
        public TagBrowseError Prev()
        {
            // Prev is limited only by the start of the list. Entries already removed by
            // GetNextBatch cannot be reached.
            int prevIndex = _curIndex - 1;
            if (prevIndex < TagBrowseSession.FirstIndex)
            {
                return TagBrowseError.ReadBeforeTheFirst;
            }
            _curIndex = prevIndex;
            return TagBrowseError.NoError;
        }

        /// <summary>
        /// Get batch of next tags
        /// </summary>
        /// <param name="count">Number of next tags to consider, must be greater than 0</param>
        /// <param name="tagBrowseEntries">Collection of tag browse entries found starting with (and including) the current tag.
        ///     The length of the list returned will be less than 'count' if the end of list was reached.</param>
        /// <returns>TagBrowseError.NoError, TagBrowseError.ReadPastTheLast, TagBrowseError.Pending or
        /// TagBrowseError.LastBatch if the end of list was reached.</returns>
        public TagBrowseError GetNextBatch(Int32 count, ref IList<TagBrowseEntry> tagBrowseEntries)
        {
            TagBrowseError err = TagBrowseError.NoError;
            tagBrowseEntries = new List<TagBrowseEntry>();

            var newIdx = _curIndex + count;
            // Batches start after the current entry, so the entry at _curIndex itself is not
            // included.
            if (_curIndex >= _tagBrowseEntries.Count)
            {
                err = TagBrowseError.ReadPastTheLast; // This is an error to Scandata - returned when this API is called and _curIndex = CurrentTotal - 1.
            }
            else if (newIdx > _lastReconciledIndex && !AllEntriesReceived)
            {
                err = TagBrowseError.Pending; // The reconciler doesn't know if newIdx is out of range. Indicate to the client that they should try again.
            }
            else
            {
                // Just return what we have. We can remove this list now, since Scandata won't use
                // Prev() ever again after we start calling GetNextBatch
                var rangeStartIdx = _curIndex+1;
                // For example, with _curIndex 4 and count 3, entries 5, 6 and 7 are returned and
                // removed, and _curIndex goes back to 4. The next batch then starts at the new
                // entry 5.
                var n = 0;
                for (int i = 0; i < count; i++)
                {
                    if ((_curIndex = _curIndex + 1) < CurrentTotal)
                    {
                        tagBrowseEntries.Add(_tagBrowseEntries[_curIndex]);
                        n++;
                    }
                    else
                    {
                        err = TagBrowseError.LastBatch;
                        break;
                    }
                }
                if (n > 0)
                {
                    // Removing the delivered entries moves later entries down by n. Both indexes
                    // are shifted to match, and the name map is updated for the moved entries.
                    // Delivered names map below any reconciled index.
                    for (int i = rangeStartIdx; i < rangeStartIdx + n; i++)
                    {
                        _tagBrowseEntriesNames[_tagBrowseEntries[i].TagName] = int.MinValue;
                    }
                    _tagBrowseEntries.RemoveRange(rangeStartIdx, n);
                    for (int i = rangeStartIdx; i < CurrentTotal; i++)
                    {
                        _tagBrowseEntriesNames[_tagBrowseEntries[i].TagName] = i;
                    }
                    _lastReconciledIndex -= n;
                    _curIndex -= n;
                }
            }
            return err;
        }

        /// <summary>
        /// Retrieve a field for the current tag
        /// </summary>
        /// <param name="fieldName">Field to retrieve</param>
        /// <param name="fieldValue">The value of the field</param>
        /// <returns>TagBrowseError.NoError, TagBrowseError.ReadBeforeTheFirst, TagBrowseError.ReadPastTheLast or
        /// TagBrowseError.InvalidBrowsingField</returns>
        public TagBrowseError GetField(TagBrowseFieldId fieldName, ref IPSIValue fieldValue)
        {
            // Unless the lookup succeeds, the output is an empty string value, so callers must
            // check the returned error before using it.
            fieldValue = new PSIValue<string>(string.Empty);
            TagBrowseError retError = TagBrowseError.InvalidBrowsingField;

            if (_curIndex < TagBrowseSession.FirstIndex) {
                retError = TagBrowseError.ReadBeforeTheFirst;
            } else if (_curIndex > CurrentTotal - 1) {
                retError = TagBrowseError.ReadPastTheLast;
            } else {
                TagBrowseEntry curTagBrowseEntry = _tagBrowseEntries[_curIndex];
                foreach (KeyValuePair<TagBrowseFieldId, IPSIValue> field in curTagBrowseEntry.TagFields) {
                    if (field.Key == fieldName) {
                        fieldValue = field.Value;
                        retError = TagBrowseError.NoError;
                        break;
                    }
                }
            }
            return retError;
        }

        /// <summary>
        /// Finalize status of entries from the last call to 'GetNextBatch'
        /// </summary>
        /// <param name="count">Length (descriptor) of this batch, this must match the count passed to 'GetNextBatch'</param>
        public void NextBatchComplete(int count)
        {
            // Returns early when everything received is already reconciled, in which case count is
            // ignored.
            if (_lastReconciledIndex >= CurrentTotal-1) return;

            // Ensure ordering of the first part of the list
            IEnumerable<TagBrowseEntry> itemsToOrder;
            // Only the unreconciled tail is sorted and appended after the fixed prefix. Entries
            // already reconciled keep their order even if later arrivals would sort before them.
            if (_lastReconciledIndex < CurrentTotal - 2) // dont bother ordering a list of 1 item
            {
                itemsToOrder = _tagBrowseEntries.GetRange(_lastReconciledIndex + 1, CurrentTotal - _lastReconciledIndex - 1);
                TagBrowseHelper.Order(ref itemsToOrder, _sortOrder);
                _tagBrowseEntries.RemoveRange(_lastReconciledIndex + 1, CurrentTotal - _lastReconciledIndex - 1);
                _tagBrowseEntries.AddRange(itemsToOrder);
            }
            // After all sessions finish, everything counts as reconciled. Before that, only count
            // more entries are released. For example, with the index at 9 and a count of 50, it
            // becomes 59, or the last entry's index if fewer entries exist.
            var oldLastReconciledIndex = _lastReconciledIndex;
            if (AllEntriesReceived)
            {
                // Grab all of the entries up until the last, this will close the batch
                _lastReconciledIndex = CurrentTotal - 1;
            }
            else
            {
                // Increase our current index by the count we were on, minus 1 for the first element
                _lastReconciledIndex = Math.Min(_lastReconciledIndex + count, CurrentTotal - 1);
            }

            //rebuild entry -> index mapping in reconciled region
            for (int i = oldLastReconciledIndex + 1; i < CurrentTotal; i++)
            {
                // The sorted tail has new positions. The map entries for this range are rebuilt so
                // that AddEntries replaces the right slot.
                _tagBrowseEntriesNames[_tagBrowseEntries[i].TagName] = i;
            }
        }

        /// <summary>
        /// Sets the current number of sessions being reconciled to the given count
        /// </summary>
        /// <param name="count">number of reconciling sessions</param>
        public void SetActiveSessions(int count)
        {
            _activeSessions = count;
        }

        /// <summary>
        /// The result is true when the two counts are equal, including 0 == 0 before any session is
        /// registered.
        /// </summary>
        protected bool AllEntriesReceived
        {
            get
            {
                return _activeSessions == _completedSessions;
            }
        }

        #region Private Variables and Functions

        /// <summary>
        /// Datasource Information
        /// Keys are the datasource names
        /// </summary>
        private Dictionary<string, DataSourceInfo> _datasourceInfos;

        /// <summary>
        /// Counts of tags per datasource
        /// Keys are the datasource names
        /// </summary>
        private Dictionary<string, int> _datasourceCounts;

        /// <summary>
        /// List of browse entries for this browsing operation
        /// </summary>
        private List<TagBrowseEntry> _tagBrowseEntries;

        /// <summary>
        /// A dictionary of browse tag names to index in tagbrowseentry for this browsing operation
        /// </summary>
        private Dictionary<string, int> _tagBrowseEntriesNames;

        /// <summary>
        /// A list which gives us the sort key field
        /// </summary>
        List<KeyValuePair<TagBrowseFieldId, bool>> _sortOrder;

        /// <summary>
        /// The index of the current tag of the session
        /// </summary>
        private int _curIndex;

        /// <summary>
        /// The index at which data has been completely sorted. 
        /// By having this value sort has been completed up unitl and including the item at 
        /// this index.
        /// </summary>
        private int _lastReconciledIndex;

        /// <summary>
        /// The expected amount of tags which this browsing session will return
        /// </summary>
        private int _expectedTotal;

        /// <summary>
        /// The current number of sessions being reconciled
        /// </summary>
        private int _activeSessions = 0;

        /// <summary>
        /// The number of sessions that have issued and completed browse calls
        /// </summary>
        private int _completedSessions = 0;

        /// <summary>
        /// Tests whether a datasource is better than the other to handle a tag browse task
        /// </summary>
        /// <param name="oldInfo">current datasource info</param>
        /// <param name="newInfo">new datasource info</param>
        /// <returns>true if new datasource info is better than the old datasource info, false otherwise</returns>
        private bool DataSourceInfoIsBetter(DataSourceInfo oldInfo, DataSourceInfo newInfo)
        {
            // Priority rules:
            //  -- offline < online
            //  -- invalid < undefined < 0 < (0+i) < 1 (-1 is non-peering)
            //  -- lower priority value wins
            if (newInfo == null)
                return false;
            // Any known datasource beats none. A null new info never wins, which keeps tags whose
            // datasource was never added from replacing others.
            if (oldInfo == null)
                return true;
            // Online status is compared first, and an online source always beats an offline one.
            // Peer state is used only when the online status is the same.
            if (oldInfo.DatasourceOnlineStatus == newInfo.DatasourceOnlineStatus)
            {
                // A larger PeerDataSourceState value wins, except that Invalid never wins over a
                // valid state (see below).
                if (oldInfo.DatasourcePeerState < newInfo.DatasourcePeerState)
                {
                    return true;
                }
                else if (oldInfo.DatasourcePeerState == newInfo.DatasourcePeerState)
                {
                    // With equal peer state, the lower priority number wins. A tie keeps the old
                    // source.
                    if (oldInfo.DatasourcePriority > newInfo.DatasourcePriority)
                    {
                        return true;
                    }
                }
                else // not the case where new is bigger
                {
                    // handle case where new is smaller
                    if (newInfo.DatasourcePeerState == PeerDataSourceState.Invalid)
                    {
                        // When the new state is smaller, it still wins over an Invalid old state,
                        // and otherwise it wins only on a lower priority number.
                        return false;
                    }
                    else if (oldInfo.DatasourcePeerState == PeerDataSourceState.Invalid)
                    {
                        return true;
                    }
                    else if (oldInfo.DatasourcePriority > newInfo.DatasourcePriority)
                    {
                        return true;
                    }
                }
            }
            else if (!oldInfo.DatasourceOnlineStatus)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
