/*
 * Request to start synchronisation, carrying the server, the redundant session and whether this
 * side is primary; it adds no ToString of its own, so only the action and result print.
 */
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class StartSynchronisationData : ActionData
	{
		public StartSynchronisationData(IServer server, ISession redundantSession, bool isPrimary) :
			base(ActionData.ActionType.StartSynchronisation)
		{
			Server = server;
			RedundantSession = redundantSession;
			Primary = isPrimary;
		}

		public IServer Server
		{
			get;
			private set;
		}

		public ISession RedundantSession
		{
			get;
			private set;
		}

		public bool Primary
		{
			get;
			private set;
		}
	}
}
