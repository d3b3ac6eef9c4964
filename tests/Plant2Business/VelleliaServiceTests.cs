/*
 * Runs small workflows through Host.Run inside a Services scope, then checks what reached the
 * host's services by querying them with XPath-style expressions through services.Values. The
 * submit test turns a two-row table into samples for the stream that MeterStream names, and checks
 * the item, property, type, value, time and quality of each row. The two scope tests check that
 * UserScopeActivity opens one session for its user and marks it released once its children have
 * run. One test binds the password and the other sets it directly.
 */
using System;
using System.Data;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>The sample stream that a workflow definition names.</summary>
    public class MeterStream : ISampleStream
    {
        /// <summary>
        /// These four values reappear in the XPath predicate of the submit test, so a change here
        /// must be made there too.
        /// </summary>
        public string Description { get { return "meter M1 energy"; } }
        public string ItemFullName { get { return "Site.Area.M1"; } }
        public string ItemPropertyName { get { return "Energy"; } }
        public string SampleTypeCode { get { return "Forecast"; } }
    }

    public class VelleliaServiceTests
    {
        [Fact]
        public void SubmitRuntimeDataWritesEachRowAsASampleThroughTheHostsService()
        {
            using (var services = new Services())
            {
                var data = new DataSet();
                DataTable table = data.Tables.Add("Data");
                table.Columns.Add("When", typeof(DateTime));
                table.Columns.Add("Energy", typeof(double));
                table.Columns.Add("Q", typeof(string));
                // Rows are added in time order, and the sample query returns them in that order.
                // So index 1 of the time query holds the second row's time, expected in UTC with a
                // Z suffix.
                table.Rows.Add(new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc), 1.5, "Good");
                table.Rows.Add(new DateTime(2024, 3, 1, 11, 0, 0, DateTimeKind.Utc), 2.5, "Good");
                var root = new Plant2BusinessActivity();
                // The column names must match the table's columns, and the horizon lies before
                // both rows' times.
                var submit = new SubmitRuntimeDataActivity { Name = "submit", Username = "operator", Password = "secret", InputDataSet = data, InputTableName = "Data",
                    DateTimeColumn = "When", ValueColumn = "Energy", QualityColumn = "Q", SampleStreamInfo = new MeterStream(), DatabaseTimeHorizonUtc = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc) };
                root.Activities.Add(submit);
                var runtime = new WorkflowRuntime();
                runtime.AddService(new SubmitRuntimeDataService());

                // Each test requires Host.Run to return null before it looks at the results.
                Assert.Null(Host.Run(runtime, root));

                Assert.Equal(2, submit.RowsProcessed);
                Assert.Equal(new[] { "1.5", "2.5" }, services.Values("sample[@item='Site.Area.M1' and @property='Energy' and @type='Forecast']/@value"));
                Assert.Equal("2024-03-01T11:00:00Z", services.Values("sample/@time")[1]);
                Assert.Equal(new[] { "Good", "Good" }, services.Values("sample/@quality"));
            }
        }

        [Fact]
        public void UserScopeOpensASessionForItsChildrenAndReleasesIt()
        {
            using (var services = new Services())
            {
                // The password is bound, as a workflow parameter would be.
                var root = new SequentialWorkflowActivity("root") { Description = "secret" };
                var scope = new UserScopeActivity { Username = "operator" };
                scope.SetBinding(UserScopeActivity.PasswordProperty, new System.Workflow.ComponentModel.ActivityBind("root", "Description"));
                string seen = null;
                var step = new CodeActivity("step");
                // The handler runs inside the scope, so it captures the session id while the
                // session is open. The final query checks that this same id was released.
                step.ExecuteCode += (s, e) => seen = scope.SessionId;
                scope.Activities.Add(step);
                root.Activities.Add(scope);

                Assert.Null(Host.Run(new WorkflowRuntime(), root));

                Assert.Equal(new[] { seen }, services.Values("session[@user='operator' and @released='true']/@id"));
            }
        }

        [Fact]
        public void UserScopeOpensASessionWithAPasswordSetDirectly()
        {
            using (var services = new Services())
            {
                var root = new SequentialWorkflowActivity("root");
                root.Activities.Add(new UserScopeActivity { Username = "operator", Password = "secret" });

                Assert.Null(Host.Run(new WorkflowRuntime(), root));

                Assert.Single(services.Values("session[@user='operator' and @released='true']/@id"));
            }
        }
    }
}
