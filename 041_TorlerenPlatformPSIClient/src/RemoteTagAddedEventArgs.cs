/*
 * Event arguments carrying one tag reference, set only in the constructor.
 */
using System;

namespace Torleren.Platform.PSI.Client
{
    public class RemoteTagAddedEventArgs : EventArgs
    {
        public RemoteTagAddedEventArgs(TagReference tagReference)
        {
            Reference = tagReference;
        }

        public TagReference Reference { get; private set; }
    }
}
