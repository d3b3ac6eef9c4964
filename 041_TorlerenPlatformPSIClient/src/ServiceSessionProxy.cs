/*
 * Session proxy that also holds a session service type, fixed at construction and exposed
 * read-only through ServiceType.
 */
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
	public class ServiceSessionProxy : SessionProxy
	{
		private SessionServiceType _type;

		public ServiceSessionProxy( ISession session, ITaskQueue taskQueue, SessionServiceType type ) : base( session, taskQueue )
		{
			_type = type;
		}

		public SessionServiceType ServiceType { get { return _type; } }
	}
}
