using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Helper class that performs method dispatch based on message type.
    /// 
    /// m = new MessageDispathcer[Session]();
    /// m.Invoke(this, msg);
    /// </summary>
    public class MessageDispatcher<T>
    {
        private Dictionary<Type, MethodInfo> _dispatchTable = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Initializes a new instance of <c>MessageDispatcher</c> class and initializes the dispatch table.
        /// </summary>
        public MessageDispatcher()
        {
            // Only non-public instance methods of T are scanned; public or static handlers are
            // never registered.
            MethodInfo[] methods = typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (MethodInfo m in methods)
            {
                if (Attribute.IsDefined(m, typeof(MessageHandlerAttribute)))
                {
                    // Passing true includes inherited attribute instances; each one adds a
                    // separate table entry for the same method.
                    object[] attributes = m.GetCustomAttributes(typeof(MessageHandlerAttribute), true);

                    if (attributes.Length > 0)
                    {
                        foreach (MessageHandlerAttribute att in attributes)
                        {
                            m.GetParameters();

                            // Add throws if two handlers claim the same message type, so each
                            // message type may map to only one method in T.
                            _dispatchTable.Add(att.Type, m);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatch table stores message type as key and MethodInfo object as value.
        /// </summary>
        public Dictionary<Type, MethodInfo> DispatchTable { get { return _dispatchTable; } }

        /// <summary>
        /// Executes a method associated with the specified message type.
        /// </summary>
        /// <param name="obj">Object instance that method to execute belongs to.</param>
        /// <param name="message">Encapsulated message.</param>
        public void Invoke(T obj, params object[] message)
        {
            // The handler is selected by the runtime type of the second argument, not the first,
            // and must be an exact key match; a derived or unregistered type throws
            // KeyNotFoundException. All arguments are passed on to the handler, so its parameter
            // list must match them.
            _dispatchTable[message[1].GetType()].Invoke(obj, message);
        }
    }
}
