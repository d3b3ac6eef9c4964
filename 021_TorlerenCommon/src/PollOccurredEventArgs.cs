using System;

namespace Torleren.Common
{
    /// <summary>
    /// Provide an event arg for event that occured on poll.
    /// </summary>
    [Serializable]
    public class PollOccurredEventArgs:EventArgs
    {
        /// <summary>
        /// Kept exactly as passed to the constructor, with no conversion to local time or UTC.
        /// </summary>
        private readonly DateTime pollTimeStamp;

         /// <summary>
        /// Construct a poll occured methos.
        /// </summary>
        public PollOccurredEventArgs(DateTime pollTimeStamp)
        {
            this.pollTimeStamp = pollTimeStamp;         
        }

        /// <summary>
        /// Gets the time stamp of the poll.
        /// </summary>
        public DateTime PollTimeStamp
        {
            get { return pollTimeStamp; }
        }
    }
}
