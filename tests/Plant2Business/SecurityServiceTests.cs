using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Torleren.Vellelia.WebServiceClients.Security;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>Stand-in for the Vellelia server's security service: opens a session per user and remembers releases.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SecurityService : ISecurity
    {
        public readonly List<string> Released = new List<string>();
        int next;

        public CreateSessionResponse CreateSession(CreateSessionRequest request)
        {
            if (request.Password != "secret") throw new FaultException("invalid credentials");
            return new CreateSessionResponse { Session = new Session { User = request.Username, SessionID = request.Username + "-" + (++next) } };
        }

        public ReleaseSessionResponse ReleaseSession(ReleaseSessionRequest request)
        {
            lock (Released) Released.Add(request.Session.User + ":" + request.Session.SessionID);
            return new ReleaseSessionResponse();
        }
    }

    public class UserScopeTests
    {
        [Fact]
        public void UserScopeOpensASessionForItsChildrenAndReleasesIt()
        {
            var service = new SecurityService();
            var host = new ServiceHost(service, new Uri("http://localhost:18731/Vellelia/Security"));
            host.AddServiceEndpoint(typeof(ISecurity), new BasicHttpBinding(), "");
            host.Open();
            try
            {
                // The validator wants the password bound (as a workflow parameter would be), not typed in.
                var root = new SequentialWorkflowActivity("root") { Description = "secret" };
                var scope = new UserScopeActivity { Username = "operator" };
                scope.SetBinding(UserScopeActivity.PasswordProperty, new System.Workflow.ComponentModel.ActivityBind("root", "Description"));
                string seen = null;
                var step = new CodeActivity("step");
                step.ExecuteCode += (s, e) => seen = scope.SessionId;
                scope.Activities.Add(step);
                root.Activities.Add(scope);

                Assert.Null(Host.Run(new WorkflowRuntime(), root));

                Assert.Equal("operator-1", seen);
                Assert.Equal(new[] { "operator:operator-1" }, service.Released);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
