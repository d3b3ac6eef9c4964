/*
 * Maps each non-zero staleness period to a StalenessPeriodGroup, so tags with the same period
 * share one timer. AddOrUpdateTag moves a tag between groups when its period changes. It creates
 * groups as needed with the manager's task queue and tolerance, and disposes a group once its last
 * tag leaves. Dispose disposes every remaining group.
 */
using System;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    internal class StalenessPeriodManager : IDisposable
    {
        /// <summary>
        /// Keyed by staleness period; each group owns its own timer.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, StalenessPeriodGroup> _groups = new System.Collections.Generic.Dictionary<int, StalenessPeriodGroup>();
        private ITaskQueue _taskQueue;
        private int _tolerance;
        private bool _disposed = false;

        #region Constructor/Destructor/Dispose
        public StalenessPeriodManager(ITaskQueue taskQueue, int tolerance)
        {
            _taskQueue = taskQueue;
            _tolerance = tolerance;
        }

        /// <summary>
        /// Runs only if Dispose was not called. It leaves the groups alone and fails a Debug.Assert
        /// in debug builds.
        /// </summary>
        ~StalenessPeriodManager()
        {
            Dispose(false);
            System.Diagnostics.Debug.Assert(false, String.Format("Your code should explicitly call the {0} Dispose method to shut it down correctly.", this.ToString()));
        }

        /// <summary>
        /// The caller passes the period the tag was last registered under; if it equals
        /// tag.StalenessPeriod, nothing happens. Example: moving from 5 to 10 removes the tag from
        /// group 5, disposing that group if it is now empty, then adds the tag to group 10,
        /// creating that group if needed.
        /// </summary>
        public void AddOrUpdateTag(RemoteTag tag, int oldStalenessPeriod)
        {
            if (tag.StalenessPeriod != oldStalenessPeriod)
            {
                StalenessPeriodGroup group;
                if (_groups.TryGetValue(oldStalenessPeriod, out group))
                {
                    group.RemoveTag(tag);
                    if (group.TagCount == 0)
                    {
                        _groups.Remove(oldStalenessPeriod);
                        group.Dispose();
                        group = null;
                    }
                }
                // A period of 0 leaves the tag out of every group once it has left its old one.
                if (tag.StalenessPeriod != 0)
                {
                    if (!_groups.TryGetValue(tag.StalenessPeriod, out group))
                    {
                        group = new StalenessPeriodGroup(_taskQueue, tag.StalenessPeriod, _tolerance);
                        _groups.Add(tag.StalenessPeriod, group);
                    }
                    group.AddTag(tag);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Each group's Dispose stops its timer; the dictionary is cleared afterwards.
                    foreach (System.Collections.Generic.KeyValuePair<int, StalenessPeriodGroup> entry in _groups)
                    {
                        StalenessPeriodGroup group = entry.Value;
                        group.Dispose();
                        group = null;
                    }
                    _groups.Clear();
                }
                _disposed = true;
            }
        }

        #endregion
        #endregion
    }
}
