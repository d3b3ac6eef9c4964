// Stand-in for the project that the Vellelia runtime server serves: items (see Project.cs).
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using Torleren.Security.Authorization;
using Torleren.Vellelia.Runtime.Remoting;

namespace VelleliaRuntimeServer
{
	public sealed partial class Project : IServerItem
	{
		readonly List<KeyValuePair<string, EventHandler>> itemHandlers = new List<KeyValuePair<string, EventHandler>>();
		readonly HashSet<Guid> runningItems = new HashSet<Guid>();

		public void Start(Guid itemID)
		{
			RuntimeItem item = findItem(itemID);
			lock (sync)
				runningItems.Add(itemID);
			Trace(System.Diagnostics.TraceLevel.Info, "Item {0} started.", item.Name);
			Raise(itemID, "Started");
		}

		public void Stop(Guid itemID)
		{
			RuntimeItem item = findItem(itemID);
			lock (sync)
				runningItems.Remove(itemID);
			Trace(System.Diagnostics.TraceLevel.Info, "Item {0} stopped.", item.Name);
			Raise(itemID, "Stopped");
		}

		/// <summary>
		/// Invokes the public method of the item that has the name and as many parameters as
		/// there are arguments.
		/// </summary>
		public object Invoke(Guid itemID, string methodName, params object[] args)
		{
			RuntimeItem item = findItem(itemID);
			MethodInfo found = null;
			foreach (MethodInfo method in typeof(RuntimeItem).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (method.Name == methodName && method.GetParameters().Length == args.Length)
				{
					if (found != null)
						throw new AmbiguousMatchException("The item has more than one " + methodName + " method.");
					found = method;
				}
			}
			if (found == null)
				throw new ArgumentException("The item has no " + methodName + " method.", "methodName");
			return found.Invoke(item, args);
		}

		/// <summary>
		/// Invokes the public method of the item that has the name and the parameter types.
		/// </summary>
		public object Invoke(Guid itemID, string methodName, string[] parameterTypeNames, params object[] args)
		{
			RuntimeItem item = findItem(itemID);
			Type[] types = new Type[parameterTypeNames.Length];
			for (int i = 0; i < types.Length; i++)
			{
				types[i] = Type.GetType(parameterTypeNames[i]);
				if (types[i] == null)
					throw new ArgumentException("The type " + parameterTypeNames[i] + " is not known.", "parameterTypeNames");
			}
			MethodInfo method = typeof(RuntimeItem).GetMethod(methodName, types);
			if (method == null)
				throw new ArgumentException("The item has no " + methodName + " method with these parameters.", "methodName");
			return method.Invoke(item, args);
		}

		public void Subscribe(Guid itemID, string eventName, EventHandler handler)
		{
			findItem(itemID);
			if (typeof(RuntimeItem).GetEvent(eventName) == null)
				throw new ArgumentException("The item has no " + eventName + " event.", "eventName");
			lock (sync)
				itemHandlers.Add(new KeyValuePair<string, EventHandler>(itemID + "/" + eventName, handler));
		}

		public void Unsubscribe(Guid itemID, string eventName, EventHandler handler)
		{
			lock (sync)
				itemHandlers.Remove(new KeyValuePair<string, EventHandler>(itemID + "/" + eventName, handler));
		}

		public bool Authorize(Guid itemID, string name)
		{
			lock (sync)
				return data.Tables["Permission"].Rows.Find(new object[] { itemID, name }) != null;
		}

		public bool Authorize(Guid itemID, string name, string auditTag)
		{
			bool granted = Authorize(itemID, name);
			Trace(System.Diagnostics.TraceLevel.Info, "{0}: {1} on {2} {3}.", auditTag, name, itemID, granted ? "granted" : "denied");
			return granted;
		}

		public EffectiveScope GetPermissions(Guid itemId)
		{
			RuntimeItem item = findItem(itemId);
			OperationCollection operations = new OperationCollection();
			lock (sync)
			{
				foreach (DataRow permission in data.Tables["Permission"].Select("ItemID = '" + itemId + "'"))
					operations.Add((string)permission["Operation"]);
			}
			return new EffectiveScope(item.Name, operations);
		}

		/// <summary>
		/// Calls the handlers of an event of an item; a handler that cannot be reached is dropped.
		/// </summary>
		internal void Raise(Guid itemID, string eventName)
		{
			List<KeyValuePair<string, EventHandler>> handlers;
			lock (sync)
				handlers = itemHandlers.FindAll(h => h.Key == itemID + "/" + eventName);
			foreach (KeyValuePair<string, EventHandler> handler in handlers)
			{
				try
				{
					handler.Value(itemID, EventArgs.Empty);
				}
				catch (Exception)
				{
					lock (sync)
						itemHandlers.Remove(handler);
				}
			}
		}

		internal bool IsRunning(Guid itemID)
		{
			lock (sync)
				return runningItems.Contains(itemID);
		}

		RuntimeItem findItem(Guid itemID)
		{
			if (itemID == Guid.Empty)
				throw new ArgumentOutOfRangeException("itemID");
			lock (sync)
			{
				DataRow row = data.Tables["Item"].Rows.Find(itemID);
				if (row == null)
					throw new ArgumentException("The project has no item " + itemID + ".", "itemID");
				return new RuntimeItem(this, itemID, (string)row["Name"]);
			}
		}

		/// <summary>
		/// Sets the value of a property of an item as an update of the project data would.
		/// </summary>
		internal void SetValue(Guid itemID, string propertyName, string value)
		{
			lock (sync)
			{
				DataTable table = data.Tables["Property"];
				DataRow row = table.Rows.Find(new object[] { itemID, propertyName }) ?? table.Rows.Add(itemID, propertyName, null, null);
				row["Value"] = value;
				record(row);
				data.AcceptChanges();
			}
			Raise(itemID, "ValueChanged");
		}

		internal string GetValue(Guid itemID, string propertyName)
		{
			lock (sync)
			{
				DataRow row = data.Tables["Property"].Rows.Find(new object[] { itemID, propertyName });
				return row == null || row["Value"] is DBNull ? null : (string)row["Value"];
			}
		}
	}
}
