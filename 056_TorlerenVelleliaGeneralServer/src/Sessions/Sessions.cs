using System;
using System.Collections.Generic;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.General.Server.Sessions
{
	/// <summary>
	/// A user's request through the legacy web service, run as that user until disposed.
	/// </summary>
	public interface ILegacySession : IDisposable
	{
		/// <summary>
		/// Gets whether the client sends numbers in its own format.
		/// </summary>
		bool IsLegacyMode { get; }

		DisplayFormatInfo LegacyDisplayFormat { get; }
	}

	/// <summary>
	/// The signed-in users' sessions by id. Signing in itself belongs to the security service,
	/// which is not part of this product's server: sessions are started by the host.
	/// </summary>
	public static class SessionManager
	{
		static readonly Dictionary<Guid, UserInformation> sessions = new Dictionary<Guid, UserInformation>();

		public static Guid StartSession(string userName, string userFullName)
		{
			Guid id = Guid.NewGuid();
			lock (sessions)
			{
				sessions.Add(id, new UserInformation(userName, userFullName));
			}
			return id;
		}

		public static void EndSession(Guid sessionGuid)
		{
			lock (sessions)
			{
				sessions.Remove(sessionGuid);
			}
		}

		/// <summary>
		/// Gets the user of a session; an unknown session is refused.
		/// </summary>
		public static UserInformation GetUser(Guid sessionGuid)
		{
			lock (sessions)
			{
				UserInformation user;
				if (!sessions.TryGetValue(sessionGuid, out user))
				{
					throw new UnauthorizedAccessException("Unknown session " + sessionGuid);
				}
				return user;
			}
		}
	}

	/// <summary>
	/// Runs a request as a session's user.
	/// </summary>
	sealed class LegacySession : ILegacySession
	{
		readonly UserInformation previous;

		public LegacySession(Guid sessionGuid)
		{
			previous = UserExtenderProvider.CurrentUserSettings;
			UserExtenderProvider.CurrentUserSettings = SessionManager.GetUser(sessionGuid);
		}

		public bool IsLegacyMode { get { return false; } }

		public DisplayFormatInfo LegacyDisplayFormat { get { return DisplayFormatInfo.InvariantDisplayFormat; } }

		public void Dispose()
		{
			UserExtenderProvider.CurrentUserSettings = previous;
		}
	}
}

namespace Torleren.Vellelia.General.Server
{
	using Torleren.Vellelia.General.Server.Sessions;

	/// <summary>
	/// A user's names.
	/// </summary>
	public class UserInformation
	{
		public UserInformation(string userName, string userFullName)
		{
			UserName = userName;
			UserFullName = userFullName;
		}

		public string UserName { get; private set; }
		public string UserFullName { get; private set; }
	}

	/// <summary>
	/// The user the current request runs as; the system when none.
	/// </summary>
	public static class UserExtenderProvider
	{
		static readonly UserInformation system = new UserInformation("System", "System");

		[ThreadStatic]
		static UserInformation current;

		public static UserInformation CurrentUserSettings
		{
			get { return current ?? system; }
			internal set { current = value; }
		}
	}

	/// <summary>
	/// The base of a module's services: each call checks that the project runs and runs as the
	/// session's user.
	/// </summary>
	public abstract class ServicesBase
	{
		/// <summary>
		/// Gets the project the server runs.
		/// </summary>
		protected Framework.Project Project { get { return Framework.Project.Current; } }

		protected void CheckProjectStatus()
		{
			if (Project == null || !Project.IsRunning)
			{
				throw new InvalidOperationException("The project is not running.");
			}
		}

		/// <summary>
		/// Gets the item of the full name and type; refuses any other.
		/// </summary>
		protected T GetItem<T>(string objectId) where T : Framework.Item
		{
			T item = Project[objectId] as T;
			if (item == null)
			{
				throw new ArgumentException("No " + typeof(T).Name + " named " + objectId, "objectId");
			}
			return item;
		}

		protected void Impersonate(Guid sessionGuid, Action action)
		{
			using (new LegacySession(sessionGuid))
			{
				action();
			}
		}

		protected T Impersonate<T>(Guid sessionGuid, Func<T> func)
		{
			using (new LegacySession(sessionGuid))
			{
				return func();
			}
		}
	}

	/// <summary>
	/// The base of a module's web service.
	/// </summary>
	public abstract class WebServiceBase
	{
		/// <summary>
		/// The XML namespace of the services' answers.
		/// </summary>
		protected const string namespaceUri = "http://www.vendor.example/Vellelia/WebServices";

		int requests;

		protected Framework.Project Project { get { return Framework.Project.Current; } }

		/// <summary>
		/// Gets the number of requests served.
		/// </summary>
		public int Requests { get { return requests; } }

		/// <summary>
		/// Describes the service as XML.
		/// </summary>
		public abstract string About();

		protected void IncrementPerfCounters()
		{
			System.Threading.Interlocked.Increment(ref requests);
		}

		/// <summary>
		/// Starts a request as the session's user.
		/// </summary>
		protected ILegacySession StartUserRequest(string guid)
		{
			return new LegacySession(new Guid(guid));
		}
	}
}
