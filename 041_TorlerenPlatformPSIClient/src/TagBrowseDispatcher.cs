/*
 * Routes tag-browse reply messages that arrive on transport sessions to the TagBrowseServerSession
 * registered under that session and the reply's client handle, and passes session connected and
 * disconnected events on to every server session registered for that session. All state sits in
 * one two-level map kept by a lazily created single instance: transport session first, then
 * server-session handle. A session must go through HookupSession before RegisterTagBrowseSession
 * can succeed for any server session on it. UnhookSession drops the whole inner map at once. The
 * reply handlers are marked with MessageHandler attributes for their message types and are reached
 * through the shared static dispatcher that HookupSession registers with each session.
 */
using System.Collections.Generic;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI.Client
{
    internal sealed class TagBrowseDispatcher
    {
        /// <summary>
        /// Holds the single instance; it stays null until Instance is first read, and is then
        /// created once and reused.
        /// </summary>
        static TagBrowseDispatcher _instance = null;
        /// <summary>
        /// One dispatcher object shared by every session; HookupSession registers it alongside this
        /// instance, and UnhookSession passes the same object to UnRegisterMessageDispatcher.
        /// </summary>
        static MessageDispatcher<TagBrowseDispatcher> _dispatcher = new MessageDispatcher<TagBrowseDispatcher>();

        /// <summary>
        /// The outer key is the transport session and the inner key is the server session's Handle,
        /// which replies carry back as ClientHandle. An outer entry exists exactly while the
        /// session is hooked, meaning its events are subscribed and the dispatcher is registered
        /// with it.
        /// </summary>
        IDictionary<SessionProxy, IDictionary<long, TagBrowseServerSession>> _sessionToTagBrowseMap;

        /// <summary>
        /// Private so that instances can only come from Instance; it starts with an empty map, so
        /// nothing is hooked yet.
        /// </summary>
        private TagBrowseDispatcher()
        {
            _sessionToTagBrowseMap =
                new Dictionary<SessionProxy, IDictionary<long, TagBrowseServerSession>>();
        }

        /// <summary>
        /// The first read builds the instance and its empty map, and every later read returns that
        /// same object, so all sessions share one map.
        /// </summary>
        public static TagBrowseDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TagBrowseDispatcher();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Safe to call again for the same session: the second call finds the existing entry and
        /// does nothing, so the event handlers are never subscribed twice and the server sessions
        /// already registered are kept.
        /// </summary>
        internal void HookupSession(SessionProxy session)
        {
            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (!_sessionToTagBrowseMap.TryGetValue(session, out tagBrowseMap))
            {
                // The empty inner map is added before the events are subscribed and the dispatcher
                // is registered. That way any event or reply arriving right after hookup finds the
                // session known, and the message is treated as an unknown handle rather than an
                // unknown session.
                tagBrowseMap = new Dictionary<long, TagBrowseServerSession>();
                _sessionToTagBrowseMap.Add(session, tagBrowseMap);

                session.Connected += HandleSessionConnectedEvent;
                session.Disconnected += HandleSessionDisconnectedEvent;
                session.RegisterMessageDispatcher(this, _dispatcher);

                // Log that the TagBrowse dispatcher successfully hooked up the session
                if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher hooked up session {0}", session.Session.Name),
                        LogLevel.Basic,
                        System.Diagnostics.TraceEventType.Verbose,
                        "TagBrowsing"
                    );
                }
            }
        }

        /// <summary>
        /// Reverses HookupSession and does nothing for a session that was never hooked. No server
        /// session is notified when its entry is removed; replies for their handles that arrive
        /// afterwards are not routed to any server session.
        /// </summary>
        internal void UnhookSession(SessionProxy session)
        {
            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(session, out tagBrowseMap))
            {
                session.UnRegisterMessageDispatcher(_dispatcher);
                session.Connected -= HandleSessionConnectedEvent;
                session.Disconnected -= HandleSessionDisconnectedEvent;
                // Removing the outer entry discards every server session registered under this
                // session in one step. A later RegisterTagBrowseSession on this session fails
                // until HookupSession is called again.
                _sessionToTagBrowseMap.Remove(session);

                // Log that the TagBrowse dispatcher successfully unhooked the session
                if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher unhooked session {0}", session.Session.Name),
                        LogLevel.Basic,
                        System.Diagnostics.TraceEventType.Verbose,
                        "TagBrowsing"
                    );
                }
            }
        }

        /// <summary>
        /// Registers a server session under its SessionProxy and Handle and returns true only when
        /// both checks pass. For example, with session S hooked and handle 7 already registered, a
        /// second server session with handle 7 on S returns false and the first stays mapped. Any
        /// server session on an unhooked session also returns false. Failures are only logged,
        /// never thrown.
        /// </summary>
        internal bool RegisterTagBrowseSession(TagBrowseServerSession tagBrowseServerSession)
        {
            bool bRegistered = false;

            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(tagBrowseServerSession.SessionProxy, out tagBrowseMap))
            {
                // Checking first keeps Dictionary.Add from throwing ArgumentException on a handle
                // that already exists, and turns that case into a false result.
                if (!tagBrowseMap.ContainsKey(tagBrowseServerSession.Handle))
                {
                    tagBrowseMap.Add(tagBrowseServerSession.Handle, tagBrowseServerSession);
                    bRegistered = true;

                    // Log that the TagBrowse dispatcher registered the server session to the session
                    if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write(
                            "TagBrowsing",
                            string.Format(
                                "TagBrowsing message dispatcher registered server session #{0} to session {1}",
                                tagBrowseServerSession.Handle,
                                tagBrowseServerSession.SessionProxy.Session.Name
                            ),
                            LogLevel.Basic,
                            System.Diagnostics.TraceEventType.Verbose,
                            "TagBrowsing"
                        );
                    }
                }
                else
                {
                    // Log the error that the TagBrowse dispatcher cannot register the server session to the session because the handle exists
                    if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write(
                            "TagBrowsing",
                            string.Format(
                                "TagBrowsing message dispatcher could not register server session #{0} to session {1} due to the handle exists",
                                tagBrowseServerSession.Handle,
                                tagBrowseServerSession.SessionProxy.Session.Name
                            ),
                            LogLevel.Error,
                            System.Diagnostics.TraceEventType.Error,
                            "TagBrowsing"
                        );
                    }
                }
            }
            else
            {
                // Log the error that the TagBrowse dispatcher cannot register the server session to the session because the session does not exist
                if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format(
                            "TagBrowsing message dispatcher could not register server session #{0} to session {1} due to the session {2} does not exist",
                            tagBrowseServerSession.Handle,
                            tagBrowseServerSession.SessionProxy.Session.Name,
                            tagBrowseServerSession.SessionProxy.Session.Name
                        ),
                        LogLevel.Error,
                        System.Diagnostics.TraceEventType.Error,
                        "TagBrowsing"
                    );
                }
            }

            return bRegistered;
        }

        /// <summary>
        /// Mirrors RegisterTagBrowseSession and returns true only when an entry existed and was
        /// removed. The lookup and removal are keyed by Handle alone, so whichever object is stored
        /// under that handle on this session is the one removed. An unknown session is logged as a
        /// warning and an unknown handle as an error, and neither throws.
        /// </summary>
        internal bool UnregisterTagBrowseSession(TagBrowseServerSession tagBrowseServerSession)
        {
            bool bUnregistered = false;

            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(tagBrowseServerSession.SessionProxy, out tagBrowseMap))
            {
                if (tagBrowseMap.ContainsKey(tagBrowseServerSession.Handle))
                {
                    // After removal, replies carrying this handle find nothing, and the reply
                    // handlers log them as unknown and drop them.
                    tagBrowseMap.Remove(tagBrowseServerSession.Handle);
                    bUnregistered = true;

                    // Log that the TagBrowse dispatcher unregistered the server session to the session
                    if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                    {
                        Logger.Write(
                            "TagBrowsing",
                            string.Format(
                                "TagBrowsing message dispatcher unregistered server session #{0} from session {1}",
                                tagBrowseServerSession.Handle,
                                tagBrowseServerSession.SessionProxy.Session.Name
                            ),
                            LogLevel.Basic,
                            System.Diagnostics.TraceEventType.Verbose,
                            "TagBrowsing"
                        );
                    }
                }
                else
                {
                    // Log the error that the TagBrowse dispatcher cannot unregister the server session to the session because the handle does not exist
                    if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Error, "TagBrowsing"))
                    {
                        Logger.Write(
                            "TagBrowsing",
                            string.Format(
                                "TagBrowsing message dispatcher could not unregister server session #{0} from session {1} due to the handle does not exist",
                                tagBrowseServerSession.Handle,
                                tagBrowseServerSession.SessionProxy.Session.Name
                            ),
                            LogLevel.Error,
                            System.Diagnostics.TraceEventType.Error,
                            "TagBrowsing"
                        );
                    }
                }
            }
            else
            {
                // Log the warning that the TagBrowse dispatcher cannot unregister the server session to the session because the session does not exist
                if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Warning, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format(
                            "TagBrowsing message dispatcher could not unregister server session #{0} to session {1} due to the session {2} does not exist",
                            tagBrowseServerSession.Handle,
                            tagBrowseServerSession.SessionProxy.Session.Name,
                            tagBrowseServerSession.SessionProxy.Session.Name
                        ),
                        LogLevel.Error,
                        System.Diagnostics.TraceEventType.Warning,
                        "TagBrowsing"
                    );
                }
            }

            return bUnregistered;
        }

        /// <summary>
        /// Forwards the connected event to each server session registered under the sender, in
        /// dictionary enumeration order. A sender that is not hooked is ignored.
        /// </summary>
        void HandleSessionConnectedEvent(SessionProxy sender)
        {
            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(sender, out tagBrowseMap))
            {
                // Log the message that the TagBrowse message dispatcher received the session connected event
                if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher is handling session {0} connected", sender.Session.Name),
                        LogLevel.Basic,
                        System.Diagnostics.TraceEventType.Verbose,
                        "TagBrowsing"
                    );
                }

                // The loop walks the live inner dictionary. A server session's handler must not
                // register or unregister server sessions on this same session while the loop runs,
                // or the enumerator throws InvalidOperationException.
                foreach (var pair in tagBrowseMap)
                {
                    pair.Value.HandleSessionConnectedEvent(sender);
                }
            }
        }

        /// <summary>
        /// Forwards the disconnected event the same way as the connected event. Server sessions
        /// stay registered through a disconnect, so the same objects receive the next connected
        /// event.
        /// </summary>
        void HandleSessionDisconnectedEvent(SessionProxy sender)
        {
            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(sender, out tagBrowseMap))
            {
                // Log the message that the TagBrowse message dispatcher received the session disconnected event
                if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher is handling session {0} disconnected", sender.Session.Name),
                        LogLevel.Basic,
                        System.Diagnostics.TraceEventType.Verbose,
                        "TagBrowsing"
                    );
                }

                foreach (var pair in tagBrowseMap)
                {
                    pair.Value.HandleSessionDisconnectedEvent(sender);
                }
            }
        }

        /// <summary>
        /// The attribute ties this method to the open reply type. The cast expects the dispatcher
        /// to deliver only that type, and any other message would throw InvalidCastException here.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionOpenReplyMessage))]
        void HandleTagBrowseSessionOpenReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            var reply = (TagBrowseSessionOpenReplyMessage)message;

            // Log the message that the TagBrowse message dispatcher received the server session open reply message
            if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write(
                    "TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received server session open reply message (messageID: {0}, clientHandle: {1}, serverHandle: {2}, clientTaskID: {3}, error: {4}) via {5}",
                        reply.TaskId, reply.ClientHandle, reply.ServerHandle, reply.ClientTaskID, reply.Error, sender.Session.Name
                    ),
                    LogLevel.Basic,
                    System.Diagnostics.TraceEventType.Verbose,
                    "TagBrowsing"
                );
            }

            // The reply's ClientHandle is the Handle the server session was registered with;
            // together with the sender, it selects exactly one server session or none.
            var tagBrowse = LookupTagBrowse(sender, reply.ClientHandle);
            if (tagBrowse != null)
            {
                // The server session receives the original message and originating task unchanged,
                // so it does its own cast and reads fields such as ServerHandle and Error.
                tagBrowse.HandleTagBrowseSessionOpenReplyMessage(sender, message, originatingTask);
            }
            else
            {
                // Log the warning that the TagBrowse message dispatcher could not handle the server session open reply message due to unknown server session
                if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Warning, "TagBrowsing"))
                {
                    // An unmatched reply is dropped after this warning, with no exception and no
                    // retry. This covers replies that arrive after UnregisterTagBrowseSession or
                    // UnhookSession.
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher could not handle server session open reply message due to unknown server session #{0}",
                            reply.ClientHandle
                        ),
                        LogLevel.Error,
                        System.Diagnostics.TraceEventType.Warning,
                        "TagBrowsing"
                    );
                }
            }
        }

        /// <summary>
        /// Routes close replies exactly like open replies. This dispatcher does not unregister the
        /// server session on a close reply, so the entry stays in the map until
        /// UnregisterTagBrowseSession is called.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionCloseReplyMessage))]
        void HandleTagBrowseSessionCloseReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            var reply = (TagBrowseSessionCloseReplyMessage)message;

            // Log the message that the TagBrowse message dispatcher received the server session close reply message
            if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                Logger.Write(
                    "TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received server session close reply message (messageID: {0}, clientHandle: {1}, clientTaskID: {2}, error: {3}) via {4}",
                        reply.TaskId, reply.ClientHandle, reply.ClientTaskID, reply.Error, sender.Session.Name
                    ),
                    LogLevel.Basic,
                    System.Diagnostics.TraceEventType.Verbose,
                    "TagBrowsing"
                );
            }

            var tagBrowse = LookupTagBrowse(sender, reply.ClientHandle);
            if (tagBrowse != null)
            {
                // The server session itself decides what the close reply means, including any
                // error it carries; the dispatcher only routes it.
                tagBrowse.HandleTagBrowseSessionCloseReplyMessage(sender, message, originatingTask);
            }
            else
            {
                // Log the warning that the TagBrowse message dispatcher could not handle the server session close reply message due to unknown server session
                if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Warning, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher could not handle server session close reply message due to unknown server session #{0}",
                            reply.ClientHandle
                        ),
                        LogLevel.Error,
                        System.Diagnostics.TraceEventType.Warning,
                        "TagBrowsing"
                    );
                }
            }
        }

        /// <summary>
        /// Routes each batch reply to its server session the same way. Every batch is delivered as
        /// a separate call in the order the session hands them over, and nothing is buffered here.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionNextBatchReplyMessage))]
        void HandleTagBrowseSessionNextBatchReplyMessage(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            var reply = (TagBrowseSessionNextBatchReplyMessage)message;

            // Log the message that the TagBrowse message dispatcher received the server session next batch reply message
            if (Logger.ShouldLog(LogLevel.Basic, System.Diagnostics.TraceEventType.Verbose, "TagBrowsing"))
            {
                // The batch size written to the verbose log is the entry count of TagBrowseEntries
                // in this reply.
                Logger.Write(
                    "TagBrowsing",
                    string.Format("TagBrowsing message dispatcher received server session next batch reply message (messageID: {0}, clientHandle: {1}, clientTaskID: {2}, batchSize: {3}, error: {4}) via {5}",
                        reply.TaskId, reply.ClientHandle, reply.ClientTaskID, reply.TagBrowseEntries.Count, reply.Error, sender.Session.Name
                    ),
                    LogLevel.Basic,
                    System.Diagnostics.TraceEventType.Verbose,
                    "TagBrowsing"
                );
            }

            var tagBrowse = LookupTagBrowse(sender, reply.ClientHandle);
            if (tagBrowse != null)
            {
                // The originating task is passed through so the server session can match this
                // batch to the request it made.
                tagBrowse.HandleTagBrowseSessionNextBatchReplyMessage(sender, message, originatingTask);
            }
            else
            {
                // Log the warning that the TagBrowse message dispatcher could not handle the server session next batch reply message due to unknown server session
                if (Logger.ShouldLog(LogLevel.Error, System.Diagnostics.TraceEventType.Warning, "TagBrowsing"))
                {
                    Logger.Write(
                        "TagBrowsing",
                        string.Format("TagBrowsing message dispatcher could not handle server session next batch reply message due to unknown server session #{0}",
                            reply.ClientHandle
                        ),
                        LogLevel.Error,
                        System.Diagnostics.TraceEventType.Warning,
                        "TagBrowsing"
                    );
                }
            }
        }

        /// <summary>
        /// Returns null when the session is not hooked or no server session is registered under the
        /// handle. In the second case, TryGetValue sets the out value to null on a miss. The
        /// initial null assignment covers the first case, where the inner lookup never runs.
        /// </summary>
        TagBrowseServerSession LookupTagBrowse(SessionProxy session, long clientHandle)
        {
            TagBrowseServerSession tagBrowse = null;

            IDictionary<long, TagBrowseServerSession> tagBrowseMap;
            if (_sessionToTagBrowseMap.TryGetValue(session, out tagBrowseMap))
            {
                tagBrowseMap.TryGetValue(clientHandle, out tagBrowse);
            }

            return tagBrowse;
        }
    }
}
