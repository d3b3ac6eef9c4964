/*
 * Routes session send and receive events to handlers registered for an exact message type.
 * ClusterManager feeds MessageReceived and MessageSent from every session, and callers register
 * through the manager's generic methods. Each handler kind has its own map from Type to one
 * combined multicast delegate. Dispatch holds a reader lock and registration a writer lock on one
 * shared lock object, so a registration and a dispatch never run together. Sent events that carry
 * an exception go to the failed handlers instead of the sent handlers.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Net;
using Torleren.Platform.Collections;
using Torleren.Platform.Logging;
using Torleren.Platform.Threading;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
   // delegate signatures for receive, send and failed handlers - IMessages should be typed in client app
   public delegate void MessageReceivedHandler(ISession sender, IMessage message);
   public delegate void MessageSentHandler(ISession sender, IMessage message);
   /// <summary>
   /// Receives the exception carried by the session event when a send failed.
   /// </summary>
   public delegate void MessageFailedHandler(ISession sender, IMessage message, NetException ex);

   internal class MessageDispatcher
   {
      /// <summary>
      /// Read once from the settings (default value 10000) before the type is first used, so later
      /// changes to the setting do not apply here.
      /// </summary>
      private static readonly int dispatchSyncTimeout = ClusterManagerSettings.Default.MessageDispatcherLockTimeout;

      public MessageDispatcher()
      {
         receivedHandlers = new KeyNotFoundNullReturnDictionary<Type, MessageReceivedHandler>();
         sentHandlers = new KeyNotFoundNullReturnDictionary<Type, MessageSentHandler>();
         failedHandlers = new KeyNotFoundNullReturnDictionary<Type, MessageFailedHandler>();
      }


      public void MessageReceived(object sender, SessionEventArgs args)
      {
         // Malformed events are logged and dropped before the try block, so no lock is taken or
         // released.
         if (sender == null || args == null || args.Message == null)
         {
            Logger.Write("Message dispatcher - ignoring badly formed message", System.Diagnostics.TraceEventType.Warning, Category.Network); 
            return;
         }

         try
         {
            // The key is the exact runtime type. RegisterReceiveHandlerFor<IMessage> stores
            // typeof(IMessage), which never equals the concrete type of a received message, so
            // base-type registrations are not found.
            Type type = args.Message.GetType();

            if (Logger.ShouldLog(40, Category.Network))
            {
               Logger.Trace(40, Category.Network, "", "client received message (type)", type);
            }

            // Handlers run under the reader lock, so a registration requested during dispatch
            // waits until they return.
            dispatchSync.AcquireReaderLock(dispatchSyncTimeout);
            // A null lookup result means no handler for this type; the message is then logged and
            // dropped.
            MessageReceivedHandler messageReceivedHandler = receivedHandlers[type];

            if (messageReceivedHandler != null)
            {
               // The as cast hands a sender that is not an ISession to the handler as null.
               messageReceivedHandler(sender as ISession, args.Message);
            }
            else
            {
               Logger.Write("Message dispatcher - ignoring message of unregistered type : " + type.ToString(), System.Diagnostics.TraceEventType.Warning, Category.Network);
            }
         }
         catch (System.ApplicationException)
         {
            // Any ApplicationException from the try block, including one thrown by a handler, is
            // logged and not rethrown. Other exception types propagate after the finally block.
            Logger.Write("Message dispatcher could not dispatch message", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }

      public void MessageSent(object sender, SessionEventArgs args)
      {
         if (sender == null || args == null || args.Message == null)
         {
            // Unlike MessageReceived, malformed sent events are dropped without logging.
            return;
         }

         try
         {
            Type type = args.Message.GetType();

            if (Logger.ShouldLog(40, Category.Network))
            {
               Logger.Trace(40, Category.Network, "", "client sending message (type)", type);
            }

            dispatchSync.AcquireReaderLock(dispatchSyncTimeout);

            // A non-null Exception marks a failed send, which goes to the failed handlers with
            // that exception. A type with no handler of the matching kind is skipped silently.
            if (args.Exception == null)
            {
               MessageSentHandler messageSentHandler = sentHandlers[type];
               if (messageSentHandler != null)
               {
                  messageSentHandler(sender as ISession, args.Message);
               }
            }
            else
            {
               MessageFailedHandler messageFailedHandler = failedHandlers[type];
               if (messageFailedHandler != null)
               {
                  messageFailedHandler(sender as ISession, args.Message, args.Exception);
               }
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Message dispatcher could not dispatch message", System.Diagnostics.TraceEventType.Error, Category.Network);
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }

      }

      IReaderWriterLock dispatchSync = new ReaderWriterLockWrapper();

      #region Transparent message handling handler registers and unregisters
      public void RegisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage
      {
         // A null handler is ignored before any lock is taken.
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // The first handler is stored as it is. A later one is combined with +=, which builds
            // a new delegate, so the entry is removed and re-added. Example: registering A then B
            // leaves one delegate that calls A, then B.
            if (!receivedHandlers.ContainsKey(type))
            {
               receivedHandlers.Add(type, handler);
            }
            else
            {
               MessageReceivedHandler messageReceivedHandler = receivedHandlers[type];

               messageReceivedHandler += handler;
               receivedHandlers.Remove(type);
               receivedHandlers.Add(type, messageReceivedHandler);
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not register received handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }


      public void UnregisterReceiveHandlerFor<T>(MessageReceivedHandler handler) where T : IMessage
      {
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // For a type with nothing registered the lookup yields null and nothing changes.
            MessageReceivedHandler messageReceivedHandler = receivedHandlers[type];

            if (messageReceivedHandler != null)
            {
               // -= removes the last matching occurrence, so a handler registered twice still runs
               // once. When nothing remains the result is null and the entry is dropped, so the
               // next registration takes the Add path.
               messageReceivedHandler -= handler;
               receivedHandlers.Remove(type);
               if (messageReceivedHandler != null)
               {
                  receivedHandlers.Add(type, messageReceivedHandler);
               }
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not unregister received handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }

      public void RegisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage
      {
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // Same combine-and-replace steps as for received handlers.
            if (!sentHandlers.ContainsKey(type))
            {
               sentHandlers.Add(type, handler);
            }
            else
            {
               MessageSentHandler messageSentHandler = sentHandlers[type];

               messageSentHandler += handler;
               sentHandlers.Remove(type);
               sentHandlers.Add(type, messageSentHandler);
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not register sent handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }

      public void UnregisterSentHandlerFor<T>(MessageSentHandler handler) where T : IMessage
      {
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // Same remove-and-drop steps as for received handlers.
            MessageSentHandler messageSentHandler = sentHandlers[type];

            if (messageSentHandler != null)
            {
               messageSentHandler -= handler;
               sentHandlers.Remove(type);
               if (messageSentHandler != null)
               {
                  sentHandlers.Add(type, messageSentHandler);
               }
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not unregister sent handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }

      public void RegisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage
      {
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // Same combine-and-replace steps as for received handlers.
            if (!failedHandlers.ContainsKey(type))
            {
               failedHandlers.Add(type, handler);
            }
            else
            {
               MessageFailedHandler messageFailedHandler = failedHandlers[type];

               messageFailedHandler += handler;
               failedHandlers.Remove(type);
               failedHandlers.Add(type, messageFailedHandler);
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not register failed handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }

      public void UnregisterFailedHandlerFor<T>(MessageFailedHandler handler) where T : IMessage
      {
         if (handler == null)
         {
            return;
         }

         try
         {
            Type type = typeof(T);

            dispatchSync.AcquireWriterLock(dispatchSyncTimeout);

            // Same remove-and-drop steps as for received handlers.
            MessageFailedHandler messageFailedHandler = failedHandlers[type];

            if (messageFailedHandler != null)
            {
               messageFailedHandler -= handler;
               failedHandlers.Remove(type);
               if (messageFailedHandler != null)
               {
                  failedHandlers.Add(type, messageFailedHandler);
               }
            }
         }
         catch (System.ApplicationException)
         {
            Logger.Write("Could not unregister failed handler in Message Dispatcher", System.Diagnostics.TraceEventType.Error, Category.Network); 
         }
         finally
         {
            dispatchSync.ReleaseLock();
         }
      }
      #endregion

      #region Private member variables
      /// <summary>
      /// At most one entry per message type, holding the combined delegate of all handlers
      /// registered for it.
      /// </summary>
      private KeyNotFoundNullReturnDictionary<Type, MessageReceivedHandler> receivedHandlers;
      private KeyNotFoundNullReturnDictionary<Type, MessageSentHandler> sentHandlers;
      private KeyNotFoundNullReturnDictionary<Type, MessageFailedHandler> failedHandlers;
      #endregion
   }
}
