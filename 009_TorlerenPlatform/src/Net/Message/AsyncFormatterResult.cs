/*
 * Carries the state of an asynchronous formatter operation to callers through IAsyncResult.
 * Callers can only read it, while the async state, wait handle and completion flag are set only by
 * code in the same assembly through internal setters.
 */
using System;
using System.Threading;

namespace Torleren.Platform.Net.Message
{
    /// <summary>
    /// Simple class representing the result of an asynchronous ExtendedMessageFormatter operation
    /// </summary>
    public class AsyncFormatterResult : IAsyncResult
    {
        private object m_asyncState;
        /// <summary>
        /// Null until assigned internally, so AsyncWaitHandle can return null.
        /// </summary>
        private System.Threading.WaitHandle m_waitHandle;
        private bool m_isCompleted;

        public AsyncFormatterResult()
        {
        }

        public AsyncFormatterResult(object asyncState)
            : this()
        {
            this.AsyncState = asyncState;
        }

        #region IAsyncResult Members

        public object AsyncState
        {
            get { return m_asyncState; }
            internal set { m_asyncState = value; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return m_waitHandle; }
            internal set { m_waitHandle = value; }
        }

        public bool CompletedSynchronously
        {
            // Reported as false in every case, even if the work finished inline.
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return m_isCompleted; }
            internal set { m_isCompleted = value; }
        }

        #endregion IAsyncResult Members
    }
}
