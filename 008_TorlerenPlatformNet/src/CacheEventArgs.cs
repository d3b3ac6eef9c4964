/*
 * Carries one cache tree change to its event handlers: the affected node, its parent before and
 * after, and the kind of change, all set in the constructor and exposed read-only.
 */
using System;

namespace Torleren.Platform.Net
{
    public class CacheEventArgs : EventArgs
    {
        private ICacheItem _node;
        private ICacheItem _oldParent;
        private ICacheItem _newParent;
        private CacheChangedAction _action;

        public CacheEventArgs(ICacheItem node, ICacheItem oldParent, ICacheItem newParent, CacheChangedAction action)
        {
            _node = node;
            _oldParent = oldParent;
            _newParent = newParent;
            _action = action;
        }

        public ICacheItem Node
        {
            get { return _node; }
        }

        public ICacheItem NewParent
        {
            get { return _newParent; }
        }

        public ICacheItem OldParent
        {
            get { return _oldParent; }
        }

        public CacheChangedAction Action
        {
            get { return _action; }
        }
    }

    /// <summary>
    /// Which change a CacheEventArgs reports; ICacheStore and ISessionManager raise their added and
    /// removed events with these arguments.
    /// </summary>
    public enum CacheChangedAction
    {
        NodeAdded,
        NodeRemoved,
        CacheCleared
    }
}
