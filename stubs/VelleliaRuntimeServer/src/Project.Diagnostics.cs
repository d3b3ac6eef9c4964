// Stand-in for the project that the Vellelia runtime server serves: trace messages of what it
// does, sent to the subscribers whose trace level takes them in (see Project.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Torleren.Common;

namespace VelleliaRuntimeServer
{
	public sealed partial class Project : INotifyDiagnostics
	{
		readonly Dictionary<MessageReceivedEventHandler, TraceLevel> traceSubscribers = new Dictionary<MessageReceivedEventHandler, TraceLevel>();

		public void Subscribe(MessageReceivedEventHandler handler, TraceLevel traceLevel)
		{
			lock (sync)
				traceSubscribers[handler] = traceLevel;
		}

		public void Unsubscribe(MessageReceivedEventHandler handler)
		{
			lock (sync)
				traceSubscribers.Remove(handler);
		}

		public void ChangeTraceLevel(MessageReceivedEventHandler handler, TraceLevel traceLevel)
		{
			lock (sync)
			{
				if (!traceSubscribers.ContainsKey(handler))
					throw new ArgumentException("The handler is not subscribed.", "handler");
				traceSubscribers[handler] = traceLevel;
			}
		}

		internal void Trace(TraceLevel level, string format, params object[] args)
		{
			List<MessageReceivedEventHandler> handlers = new List<MessageReceivedEventHandler>();
			lock (sync)
			{
				foreach (KeyValuePair<MessageReceivedEventHandler, TraceLevel> subscriber in traceSubscribers)
				{
					if (level <= subscriber.Value)
						handlers.Add(subscriber.Key);
				}
			}
			MessageReceivedEventArgs e = new MessageReceivedEventArgs(new DiagnosticMessage(level, format, args));
			foreach (MessageReceivedEventHandler handler in handlers)
			{
				try
				{
					handler(Environment.MachineName, e);
				}
				catch (Exception)
				{
					Unsubscribe(handler);
				}
			}
		}
	}
}
