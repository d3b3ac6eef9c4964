/*
 * Groups remote tags that share one staleness period and regularly asks each of them to check
 * itself for a stale value. A TimerTask on the given task queue calls ProcessTags at an interval
 * derived from the period and the tolerance. Each run passes the current UTC file time and the
 * period in 100-nanosecond units to RemoteTag.CheckForStaleValue. Tags are held by tag name, and
 * the timer runs from construction until Dispose.
 */
using System;
using Torleren.Platform.Tasks;
using CG_Logging = Torleren.Platform.Logging;


namespace Torleren.Platform.PSI.Client
{
    internal class StalenessPeriodGroup : IDisposable
    {
        /// <summary>
        /// Period in seconds, as ProcessTags logs it.
        /// </summary>
        private long _period;
        private long _period100nsec;
        private int _tolerance;
        private System.Collections.Generic.Dictionary<string, RemoteTag> _remoteTags = new System.Collections.Generic.Dictionary<string,RemoteTag>();
        private TimerTask _timerTask;
        private bool _disposed = false;


        public StalenessPeriodGroup(ITaskQueue taskQueue, long period, int tolerance)
        {
            _period = period;
            // Converted to 100-nanosecond units to match DateTime.ToFileTimeUtc: 5 seconds times
            // 10,000,000 gives 50,000,000.
            _period100nsec = period * 1000L * 1000L * 10L;
            _tolerance = tolerance;
            // Tolerance is a percentage applied to the period times 1000. Period 10 and tolerance
            // 20 give 10 × 1000 × 20 / 100 = 2000, which is used for both timer arguments. Integer
            // division truncates, and the result is cast to int.
            long processingEvery = _period * 1000L * _tolerance / 100L;
            _timerTask = new TimerTask((int)processingEvery, (int)processingEvery, taskQueue, new TaskMethod(ProcessTags));
        }

        /// <summary>
        /// Runs only if Dispose was not called. It skips managed cleanup and fails a Debug.Assert
        /// in debug builds.
        /// </summary>
        ~StalenessPeriodGroup()
        {
            Dispose(false);
            System.Diagnostics.Debug.Assert(false, String.Format("Your code should explicitly call the {0} Dispose method to shut it down correctly.", this.ToString()));
        }

        public long Period
        {
            get
            {
                return _period;
            }
        }

        public int Tolerance
        {
            get
            {
                return _tolerance;
            }
        }

        public int TagCount
        {
            get
            {
                return _remoteTags.Count;
            }
        }

        public void AddTag(RemoteTag tag)
        {
            RemoteTag oldTag;
            // Keyed by tag name: a second tag with a name already present is ignored, and the
            // first one stays.
            if (!_remoteTags.TryGetValue(tag.Reference.TagName, out oldTag))
            {
                _remoteTags.Add(tag.Reference.TagName, tag);
            }
        }

        public void RemoveTag(RemoteTag tag)
        {
            RemoteTag oldTag;
            // Removes by name, so whichever tag is stored under that name is dropped; an unknown
            // name does nothing.
            if (_remoteTags.TryGetValue(tag.Reference.TagName, out oldTag))
            {
                _remoteTags.Remove(tag.Reference.TagName);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. Clearing the tags and stopping and
        /// releasing the timer happen only when called from Dispose, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _remoteTags.Clear();
                    _timerTask.Stop();
                    _timerTask.Dispose();
                    _timerTask = null;
                }
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Processeses the tags.
        /// </summary>
        /// <param name="task">The task.</param>
        private void ProcessTags(ITask task)
        {
            if (CG_Logging.Logger.ShouldLog(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient"))
            {
                string logString = String.Format("Staleness period group processing: {0} sec, Tolerance: {1} % total of {2} tags", _period, _tolerance, TagCount);
                CG_Logging.Logger.Trace(30, System.Diagnostics.TraceEventType.Verbose, "PSIClient", "", logString);
            }
            // With no tags, a timer run only logs.
            if (TagCount > 0)
            {
                // UTC file time in 100-nanosecond ticks, the same unit as _period100nsec.
                long currentTime = DateTime.Now.ToFileTimeUtc();

                foreach (System.Collections.Generic.KeyValuePair<string, RemoteTag> kvp in _remoteTags)
                {
                    RemoteTag tag = kvp.Value;
                    tag.CheckForStaleValue(currentTime, _period100nsec);
                }
            }
        }
    }
}
