// Stand-in for the security service of the project that the Vellelia runtime server serves:
// operations are granted by the Permission rows of the project data, a scope being an item name.
// The password is the project property "Password".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Torleren.Common.ConfigurationFileManagement;
using Torleren.Security.Authorization;
using Torleren.Vellelia.Runtime.Remoting;

namespace VelleliaRuntimeServer
{
	sealed class Security : MarshalByRefObject, ISecurity
	{
		readonly Project project;
		readonly ProjectAuthorizationManager manager;
		Hashtable cache = new Hashtable();

		public Security(Project project)
		{
			this.project = project;
			manager = new ProjectAuthorizationManager(project);
		}

		public AuthorizationManagerBase AuthorizationManager
		{
			get { return manager; }
		}

		public bool Initialized
		{
			get { return true; }
		}

		public bool Enabled
		{
			get { return PlatformConfiguration.ApplicationConfig.Security.Enabled; }
		}

		public OperationCollection Operations
		{
			get { return manager.Operations(); }
		}

		public Hashtable AuthorizationCache
		{
			get { return cache; }
			set { cache = value; }
		}

		public bool Authorize(string scope, string name)
		{
			string key = Environment.UserName + "|" + scope + "|" + name;
			lock (cache.SyncRoot)
			{
				if (!cache.ContainsKey(key))
					cache[key] = manager.AccessCheck(scope, name);
				return (bool)cache[key];
			}
		}

		public IEnumerable<KeyValuePair<ISecurableObject, bool>> Authorize(IEnumerable<ISecurableObject> securableObjects, string name)
		{
			List<KeyValuePair<ISecurableObject, bool>> results = new List<KeyValuePair<ISecurableObject, bool>>();
			foreach (ISecurableObject securableObject in securableObjects)
				results.Add(new KeyValuePair<ISecurableObject, bool>(securableObject, Authorize(securableObject.Scope, name)));
			return results;
		}

		public bool Authorize(string scope, string name, string auditTag)
		{
			bool granted = Authorize(scope, name);
			project.Trace(System.Diagnostics.TraceLevel.Info, "{0}: {1} in {2} {3}.", auditTag, name, scope, granted ? "granted" : "denied");
			return granted;
		}

		public bool CheckPassword(string password)
		{
			return password != null && password == project.GetProperty("Password") as string;
		}

		public void ClearSecurityCache(string identity)
		{
			lock (cache.SyncRoot)
			{
				foreach (string key in new ArrayList(cache.Keys))
				{
					if (key.StartsWith(identity + "|", StringComparison.Ordinal))
						cache.Remove(key);
				}
			}
		}

		public void Dispose()
		{
			ClearSecurityCache(Environment.UserName);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		sealed class ProjectAuthorizationManager : AuthorizationManagerBase
		{
			readonly Project project;

			public ProjectAuthorizationManager(Project project)
			{
				this.project = project;
			}

			public bool AccessCheck(string scope, string operation)
			{
				foreach (DataRow item in project.Select("Item", "Name = '" + scope.Replace("'", "''") + "'"))
				{
					if (project.Authorize((Guid)item["ID"], operation))
						return true;
				}
				return false;
			}

			public OperationCollection Operations()
			{
				OperationCollection operations = new OperationCollection();
				foreach (DataRow permission in project.Select("Permission", null))
				{
					if (!operations.Contains((string)permission["Operation"]))
						operations.Add((string)permission["Operation"]);
				}
				return operations;
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}
		}
	}
}
