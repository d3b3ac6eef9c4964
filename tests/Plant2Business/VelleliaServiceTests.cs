using System;
using System.Collections.Generic;
using System.Data;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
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

    /// <summary>Stand-in for the Vellelia server's runtime data service: keeps the samples written to it.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RuntimeDataService : IRuntimeData
    {
        public WriteSamplesRequest Written;
        public WriteSamplesResponse WriteSamples(WriteSamplesRequest request) { Written = request; return new WriteSamplesResponse(); }
    }

    /// <summary>The sample stream that a workflow definition names.</summary>
    public class MeterStream : ISampleStream
    {
        public string Description { get { return "meter M1 energy"; } }
        public string ItemFullName { get { return "Site.Area.M1"; } }
        public string ItemPropertyName { get { return "Energy"; } }
        public string SampleTypeCode { get { return "Forecast"; } }
    }

    /// <summary>
    /// Runs a service host's Open or Close on a thread of its own: Mono's WCF leaves a completed TransactionScope
    /// on the thread that opens and closes its channels, which fails the next transaction-aware call there.
    /// </summary>
    public static class OwnThread
    {
        public static void Run(Action action)
        {
            Exception error = null;
            var thread = new System.Threading.Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            if (error != null) throw error;
        }
    }

    public class VelleliaServiceTests
    {
        [Fact]
        public void SubmitRuntimeDataWritesEachRowAsASampleThroughTheHostsService()
        {
            var service = new RuntimeDataService();
            var host = new ServiceHost(service, new Uri("http://localhost:18732/Vellelia/RuntimeData"));
            host.AddServiceEndpoint(typeof(IRuntimeData), new BasicHttpBinding(), "");
            OwnThread.Run(host.Open);
            try
            {
                var data = new DataSet();
                DataTable table = data.Tables.Add("Data");
                table.Columns.Add("When", typeof(DateTime));
                table.Columns.Add("Energy", typeof(double));
                table.Columns.Add("Q", typeof(string));
                table.Rows.Add(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), 1.5, "Good");
                table.Rows.Add(new DateTime(2024, 3, 1, 11, 0, 0, DateTimeKind.Utc), 2.5, "Good");
                var root = new Plant2BusinessActivity();
                var submit = new SubmitRuntimeDataActivity { Name = "submit", Username = "operator", Password = "secret", InputDataSet = data, InputTableName = "Data",
                    DateTimeColumn = "When", ValueColumn = "Energy", QualityColumn = "Q", SampleStreamInfo = new MeterStream(), DatabaseTimeHorizonUtc = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc) };
                root.Activities.Add(submit);
                var runtime = new WorkflowRuntime();
                runtime.AddService(new SubmitRuntimeDataService());

                Assert.Null(Host.Run(runtime, root));

                Assert.Equal(2, submit.RowsProcessed);
                Assert.Equal("operator", service.Written.Credentials.Username);
                Assert.Equal("Site.Area.M1", service.Written.ItemPropertyNames[0].ItemFullName);
                SampleCollection samples = service.Written.SampleCollections[0];
                Assert.Equal(Torleren.Vellelia.WebServiceClients.RuntimeData.SampleTypeCode.Forecast, samples.SampleTypeCode);
                Assert.Equal(new[] { "1.5", "2.5" }, Array.ConvertAll(samples.Samples, x => x.Value));
                Assert.Equal(new DateTime(2024, 3, 1, 11, 0, 0, DateTimeKind.Utc).AddTicks(1), samples.End.ToUniversalTime());
            }
            finally
            {
                OwnThread.Run(host.Close);
            }
        }

        [Fact]
        public void UserScopeOpensASessionForItsChildrenAndReleasesIt()
        {
            var service = new SecurityService();
            var host = new ServiceHost(service, new Uri("http://localhost:18731/Vellelia/Security"));
            host.AddServiceEndpoint(typeof(ISecurity), new BasicHttpBinding(), "");
            OwnThread.Run(host.Open);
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
                OwnThread.Run(host.Close);
            }
        }
    }
}
