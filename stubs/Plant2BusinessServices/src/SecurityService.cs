// Stand-in for the security web service of a Vellelia server (another program of the product):
// opens a session for a user of the data file whose password matches, and marks it released.
using System;
using System.ServiceModel;
using Torleren.Vellelia.WebServiceClients.Security;

namespace Plant2BusinessServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
	public sealed class SecurityService : ISecurity
	{
		readonly ServiceData data;

		public SecurityService(ServiceData data)
		{
			this.data = data;
		}

		public CreateSessionResponse CreateSession(CreateSessionRequest request)
		{
			string id = this.data.Change(d => ServiceData.OpenSession(d, request.Username, request.Password));
			return new CreateSessionResponse { Session = new Session { User = request.Username, SessionID = id } };
		}

		public ReleaseSessionResponse ReleaseSession(ReleaseSessionRequest request)
		{
			if (this.data.Change(d => ServiceData.ReleaseSession(d, request.Session.SessionID)) == null)
				throw new InvalidOperationException("Session " + request.Session.SessionID + " is not open");
			return new ReleaseSessionResponse();
		}
	}
}
