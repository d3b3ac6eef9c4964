/*
 * Tests Plant2Business activities by building workflows in code and running them with Host.Run,
 * which returns the workflow's error or null. Root creates the top activity in web-service mode
 * with adapter field lists that describe the columns of named activities; Fields builds one such
 * list. Bound ties an activity property to a member of another activity through ActivityBind,
 * which is how data moves from step to step: CSV to transform to database, or iterator to child.
 * Each test instance gets its own temporary folder for CSV files and database files, deleted on
 * dispose. Execute and Query open those databases through the provider factory that
 * DatabaseFactory names for DatabaseType.MsSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Diagnostics;
using System.Workflow.Activities;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Plant2Business.Activities.IterationActivities;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities;
using Torleren.Vellelia.Plant2Business.Activities.DatabaseServerActivities;
using Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities;
using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Plant2Business.Mapping;
using Xunit;

namespace Plant2Business.Tests
{
    public class Plant2BusinessTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p2b-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The folder exists before any test writes into it, since xUnit builds a new instance for
        /// each test.
        /// </summary>
        public Plant2BusinessTests() { Directory.CreateDirectory(folder); }

        /// <summary>
        /// An IOException while deleting is swallowed, so cleanup doesn't fail a passing test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        /// <summary>
        /// Field mappings start as an empty list, so tests that use a transform can add their own
        /// mapping collection to it.
        /// </summary>
        static Plant2BusinessActivity Root(params AdapterFieldCollection[] adapters)
        {
            return new Plant2BusinessActivity
            {
                IntegrationMode = IntegrationMode.WebService,
                AdapterFieldCollectionList = new List<AdapterFieldCollection>(adapters),
                FieldMappingCollectionList = new List<FieldMappingCollection>()
            };
        }

        /// <summary>
        /// The collection's name matches the activity whose columns it lists, as "csv", "db",
        /// "source" and "forecast" do below.
        /// </summary>
        static AdapterFieldCollection Fields(string adapter, params AdapterField[] fields)
        {
            var collection = new AdapterFieldCollection(adapter);
            foreach (var f in fields) collection.Add(f);
            return collection;
        }

        /// <summary>
        /// Returns the activity so a binding can be set inside an expression. source is the name of
        /// the activity that supplies the value, and path is the member read from it, which may be
        /// nested, as in "CurrentRow.Row".
        /// </summary>
        static T Bound<T>(T activity, DependencyProperty property, string source, string path) where T : Activity
        {
            activity.SetBinding(property, new ActivityBind(source, path));
            return activity;
        }

        [Fact]
        public void CsvImportTransformAndDatabaseDestinationWriteEachRow()
        {
            string csv = Path.Combine(folder, "readings.csv");
            // The Ignored column has no adapter field, and the two data rows are M1 with 12.5 and
            // M2 with 7.
            File.WriteAllText(csv, "Meter,Reading,Ignored\nM1,12.5,x\nM2,7,y\n");
            string db = Path.Combine(folder, "plant.db");
            string connection = "Data Source=" + db;
            // The target table must exist before the run, since the workflow only inserts into it.
            Execute(connection, "CREATE TABLE readings (tag TEXT, value REAL)");

            var root = Root(
                Fields("csv", new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))),
                Fields("db", new AdapterField("Tag", typeof(string)), new AdapterField("Value", typeof(double)) { AllowNulls = false }));
            // The mapping collection is named after the transform activity and maps Meter to Tag
            // and Reading to Value, the db field names that the insert's parameters use.
            var mapping = new FieldMappingCollection("transform") { new FieldMapping("Meter", "Tag"), new FieldMapping("Reading", "Value") };
            root.FieldMappingCollectionList.Add(mapping);
            // The table name Data is what the transform reads back through InputTableName.
            root.Activities.Add(new CSVImportActivity { Name = "csv", FilePath = csv, HeaderRow = true, SeparationCharacter = ',', OutputType = IOType.DataSet, OutputTableName = "Data", FileCulture = "en-US" });
            // The transform reads csv's OutputDataSet and produces a DataView that the database
            // step binds to in turn.
            root.Activities.Add(Bound(new SchemaTransformActivity { Name = "transform", Source = "csv", Target = "db", InputType = IOType.DataSet, InputTableName = "Data", OutputType = IOType.DataView, OutputCulture = "en-US" },
                SchemaTransformActivity.InputDataSetProperty, "csv", "OutputDataSet"));
            // Column-sourced parameters, with no fixed value, named after the db fields Tag and
            // Value.
            var command = new DatabaseCommand("INSERT INTO readings (tag, value) VALUES (@Tag, @Value)");
            command.Parameters.Add(new DatabaseParameter("Tag", DatabaseParameter.ParameterSource.Column, null));
            command.Parameters.Add(new DatabaseParameter("Value", DatabaseParameter.ParameterSource.Column, null));
            root.Activities.Add(Bound(new DatabaseDestinationActivity { Name = "db", InputType = IOType.DataView, ConnectionString = connection, Command = command, DatabaseType = DatabaseType.MsSql, WrapUpdateInTransaction = true, ServerCulture = "en-US" },
                DatabaseDestinationActivity.InputDataViewProperty, "transform", "OutputDataView"));

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            // Ordering by tag puts M1 in row 0, with 12.5, and M2 in row 1, with 7.
            DataTable rows = Query(connection, "SELECT tag, value FROM readings ORDER BY tag");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("M1", rows.Rows[0]["tag"]);
            Assert.Equal(12.5, Convert.ToDouble(rows.Rows[0]["value"]));
            Assert.Equal(7.0, Convert.ToDouble(rows.Rows[1]["value"]));
        }

        /// <summary>
        /// The CSV import settings shared by the later tests: a header row, comma separator, en-US
        /// culture, and output as a DataSet table named Data.
        /// </summary>
        static CSVImportActivity Csv(string name, string path)
        {
            return new CSVImportActivity { Name = name, FilePath = path, HeaderRow = true, SeparationCharacter = ',', OutputType = IOType.DataSet, OutputTableName = "Data", FileCulture = "en-US" };
        }

        static DatabaseCommand Insert()
        {
            // Parameters named after the CSV's own Meter and Reading columns, unlike the first
            // test's Tag and Value.
            var command = new DatabaseCommand("INSERT INTO readings (tag, value) VALUES (@Meter, @Reading)");
            command.Parameters.Add(new DatabaseParameter("Meter", DatabaseParameter.ParameterSource.Column, null));
            command.Parameters.Add(new DatabaseParameter("Reading", DatabaseParameter.ParameterSource.Column, null));
            return command;
        }

        [Fact]
        public void HealthCheckChecksEachAdapterInTurn()
        {
            var root = Root();
            // Neither CSV file is ever written, yet both activities end Succeeded in health-check
            // mode.
            root.IntegrationMode = IntegrationMode.HealthCheck;
            var first = Csv("first", Path.Combine(folder, "first.csv"));
            var second = Csv("second", Path.Combine(folder, "second.csv"));
            root.Activities.Add(first);
            root.Activities.Add(second);

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            Assert.Equal(ActivityExecutionResult.Succeeded, first.ExecutionResult);
            Assert.Equal(ActivityExecutionResult.Succeeded, second.ExecutionResult);
        }

        [Fact]
        public void FilterThenPivotGroupsTheKeptRows()
        {
            string csv = Path.Combine(folder, "day.csv");
            // Only Tue's M2 reading is negative, which the filter below drops; the other three
            // rows are kept.
            File.WriteAllText(csv, "Day,Meter,Reading\nMon,M1,1\nMon,M2,2\nTue,M1,3\nTue,M2,-1\n");
            var root = Root(Fields("csv", new AdapterField("Day", typeof(string)), new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))));
            root.Activities.Add(Csv("csv", csv));
            // The filter is a DataView row filter; LIKE on the text column keeps readings that
            // don't start with "-". Sorting by Day orders the kept rows for the pivot.
            root.Activities.Add(Bound(new FilterDataActivity { Name = "filter", InputType = IOType.DataSet, InputTableName = "Data", RowFilterExpression = "Reading NOT LIKE '-%'", SortExpression = "Day" },
                FilterDataActivity.InputDataSetProperty, "csv", "OutputDataSet"));
            // The pivot makes one row per Day and one column per Meter value, each cell taken from
            // Reading. The grouping column becomes the key that Rows.Find looks up.
            var pivot = Bound(new PivotDataActivity { Name = "pivot", Source = "csv", InputType = IOType.DataView, OutputType = IOType.DataView, OutputTableName = "Pivot",
                GroupingColumns = new List<string> { "Day" }, PivotColumn = "Meter", PivotedValueColumn = "Reading", PassedThroughColumns = new List<string>() },
                PivotDataActivity.InputDataViewProperty, "filter", "OutputDataView");
            root.Activities.Add(pivot);

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            DataTable table = pivot.OutputDataView.Table;
            // Day comes first, then one column for each meter seen, M1 and M2.
            Assert.Equal(new[] { "Day", "M1", "M2" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
            Assert.Equal(2, table.Rows.Count);
            // Tue keeps M1 = 3. Its M2 row was filtered out, so that cell is DBNull rather than
            // "-1".
            DataRow tuesday = table.Rows.Find("Tue");
            Assert.Equal("3", tuesday["M1"]);
            Assert.Equal(DBNull.Value, tuesday["M2"]);
            // Values stay strings, because Reading was read as text.
            Assert.Equal("2", table.Rows.Find("Mon")["M2"]);
        }

        [Fact]
        public void DataViewIteratorRunsItsActivityForEachRow()
        {
            string csv = Path.Combine(folder, "rows.csv");
            File.WriteAllText(csv, "Meter,Reading\nM1,1\nM2,2\nM3,3\n");
            string connection = "Data Source=" + Path.Combine(folder, "rows.db");
            Execute(connection, "CREATE TABLE readings (tag TEXT, value REAL)");
            var root = Root(Fields("csv", new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))),
                Fields("db", new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))));
            root.Activities.Add(Csv("csv", csv));
            // The iterator walks csv's Data table and exposes each row as CurrentRow, and the
            // child db activity binds to CurrentRow.Row.
            var iterator = Bound(new DataViewIteratorActivity { Name = "each", InputType = IOType.DataSet, InputTableName = "Data" }, DataViewIteratorActivity.InputDataSetProperty, "csv", "OutputDataSet");
            int iterations = 0;
            // Iterating is raised once per row, so it counts three for the three CSV rows.
            iterator.Iterating += (s, e) => iterations++;
            // With DataRow input, the insert runs once per iteration with that row's Meter and
            // Reading.
            iterator.Activities.Add(Bound(new DatabaseDestinationActivity { Name = "db", InputType = IOType.DataRow, ConnectionString = connection, Command = Insert(), DatabaseType = DatabaseType.MsSql, ServerCulture = "en-US" },
                DatabaseDestinationActivity.InputDataRowProperty, "each", "CurrentRow.Row"));
            root.Activities.Add(iterator);

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            Assert.Equal(3, iterations);
            DataTable rows = Query(connection, "SELECT tag FROM readings ORDER BY tag");
            Assert.Equal(new object[] { "M1", "M2", "M3" }, new[] { rows.Rows[0][0], rows.Rows[1][0], rows.Rows[2][0] });
        }

        [Fact]
        public void FolderContentsIteratorImportsAndArchivesEachFile()
        {
            string inbox = Directory.CreateDirectory(Path.Combine(folder, "in")).FullName;
            string archive = Path.Combine(folder, "archive");
            File.WriteAllText(Path.Combine(inbox, "a.csv"), "Meter,Reading\nM1,1\n");
            File.WriteAllText(Path.Combine(inbox, "b.csv"), "Meter,Reading\nM2,2\n");
            // notes.txt doesn't match *.csv, so it is never read and stays in the inbox.
            File.WriteAllText(Path.Combine(inbox, "notes.txt"), "not a csv");
            var root = Root(Fields("csv", new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))));
            // MaxNumberOfFiles of 10 is above the two CSV files, so both are handled in one run.
            var files = new FolderContentsIteratorActivity { Name = "files", FolderPath = inbox, SearchPattern = "*.csv", MaxNumberOfFiles = 10 };
            var perFile = new SequenceActivity("perFile");
            // The path given to Csv is empty; the bound CurrentFilePath of the current pass
            // replaces it.
            perFile.Activities.Add(Bound(Csv("csv", ""), CSVImportActivity.FilePathProperty, "files", "CurrentFilePath"));
            // The archive folder is not created by the test, yet both CSV files end up in it after
            // the run.
            var archiver = new ArchiveCSVActivity { Name = "archive", InputType = IOType.DataSet, InputTableName = "Data", ArchiveDirectory = archive, SeparationCharacter = ',', IncludeColumnHeaders = true, PartialSuccessExtension = ".succeeded", PartialFailureExtension = ".failed" };
            // The archiver gets the same file path and the data set the CSV step parsed from it.
            archiver.SetBinding(ArchiveCSVActivity.SourceFilePathProperty, new ActivityBind("files", "CurrentFilePath"));
            archiver.SetBinding(ArchiveCSVActivity.InputDataSetProperty, new ActivityBind("csv", "OutputDataSet"));
            perFile.Activities.Add(archiver);
            files.Activities.Add(perFile);
            root.Activities.Add(files);

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            // Both CSV files were moved out of the inbox. b.csv is rewritten with its header and
            // the platform's line ending.
            Assert.Equal(new[] { "notes.txt" }, Array.ConvertAll(Directory.GetFiles(inbox), Path.GetFileName));
            Assert.Equal("Meter,Reading\nM2,2\n".Replace("\n", Environment.NewLine), File.ReadAllText(Path.Combine(archive, "b.csv")));
            Assert.True(File.Exists(Path.Combine(archive, "a.csv")));
        }

        /// <summary>A compiled workflow whose InboxFolder parameter is bound to its folder iterator's FolderPath.</summary>
        public class InboxWorkflow : Plant2BusinessActivity
        {
            /// <summary>
            /// Names of the files the iterator visits, added by the child code activity.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            /// <summary>
            /// Set from the CreateWorkflow parameter of the same name before the run starts.
            /// </summary>
            public string InboxFolder { get; set; }

            public InboxWorkflow()
            {
                // FolderPath is bound to this workflow's own InboxFolder through its Name, so the
                // iterator reads the parameter's value when it runs.
                var files = Bound(new FolderContentsIteratorActivity { Name = "files", SearchPattern = "*.csv", MaxNumberOfFiles = 10 },
                    FolderContentsIteratorActivity.FolderPathProperty, Name, "InboxFolder");
                var each = new CodeActivity("each");
                // The handler reads files.CurrentFilePath, the file of the pass in progress.
                each.ExecuteCode += (s, e) => Seen.Add(Path.GetFileName(files.CurrentFilePath));
                files.Activities.Add(each);
                Activities.Add(files);
            }
        }

        [Fact]
        public void FolderIteratorBoundToAWorkflowParameterIteratesThatFolder()
        {
            string inbox = Directory.CreateDirectory(Path.Combine(folder, "bound")).FullName;
            File.WriteAllText(Path.Combine(inbox, "a.csv"), "");
            File.WriteAllText(Path.Combine(inbox, "b.txt"), "");
            InboxWorkflow workflow = null;

            // The factory form of Host.Run lets the test keep the definition object whose Seen
            // list the run fills.
            Assert.Null(Host.Run(new WorkflowRuntime(), runtime =>
            {
                WorkflowInstance instance = runtime.CreateWorkflow(typeof(InboxWorkflow), new Dictionary<string, object> { { "InboxFolder", inbox } });
                workflow = (InboxWorkflow)instance.GetWorkflowDefinition();
                return instance;
            }));

            // b.txt doesn't match *.csv, so only a.csv is seen.
            Assert.Equal(new[] { "a.csv" }, workflow.Seen);
        }

        [Fact]
        public void RetrySequenceRetriesAfterTheDelayUntilTheContainerSucceeds()
        {
            var root = Root();
            // Three attempts with 200 ms between failures. The code activity throws on calls 1 and
            // 2 and succeeds on call 3.
            var retry = new RetrySequenceActivity { Name = "retry", MaxNumberOfAttempts = 3, FailedAttemptDelay = TimeSpan.FromMilliseconds(200) };
            var container = new RetryActivityContainerActivity();
            int calls = 0;
            var flaky = new CodeActivity("flaky");
            flaky.ExecuteCode += (s, e) => { if (++calls < 3) throw new IOException("attempt " + calls); };
            container.Activities.Add(flaky);
            retry.Activities.Add(container);
            root.Activities.Add(retry);

            var watch = Stopwatch.StartNew();
            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            Assert.Equal(3, calls);
            Assert.Equal(2, retry.FailedAttempts);
            // LastError keeps the latest failure, from call 2, even though the sequence succeeded
            // in the end.
            Assert.Equal("attempt 2", retry.LastError.Message);
            // Two failed attempts each wait 200 ms, so at least 400 ms pass in all.
            Assert.True(watch.ElapsedMilliseconds >= 400, "retries waited " + watch.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void RetrySequenceGivesUpAfterTheLastAttemptAndOnConfigurationErrors()
        {
            var root = Root();
            // With two attempts and no delay, an activity that always throws runs twice, and its
            // IOException becomes the workflow's error.
            var retry = new RetrySequenceActivity { Name = "retry", MaxNumberOfAttempts = 2, FailedAttemptDelay = TimeSpan.Zero };
            var container = new RetryActivityContainerActivity();
            int calls = 0;
            var failing = new CodeActivity("failing");
            failing.ExecuteCode += (s, e) => { calls++; throw new IOException("down"); };
            container.Activities.Add(failing);
            retry.Activities.Add(container);
            root.Activities.Add(retry);
            Assert.IsType<IOException>(Host.Run(new WorkflowRuntime(), root));
            Assert.Equal(2, calls);

            var root2 = Root();
            var retry2 = new RetrySequenceActivity { Name = "retry", MaxNumberOfAttempts = 5, FailedAttemptDelay = TimeSpan.Zero };
            var container2 = new RetryActivityContainerActivity();
            int calls2 = 0;
            var misconfigured = new CodeActivity("misconfigured");
            // An ActivityConfigurationException is not retried: one call in spite of five allowed
            // attempts, and it becomes the workflow's error.
            misconfigured.ExecuteCode += (s, e) => { calls2++; throw new Torleren.Vellelia.Workflow.Common.Exceptions.ActivityConfigurationException("bad"); };
            container2.Activities.Add(misconfigured);
            retry2.Activities.Add(container2);
            root2.Activities.Add(retry2);
            Assert.IsType<Torleren.Vellelia.Workflow.Common.Exceptions.ActivityConfigurationException>(Host.Run(new WorkflowRuntime(), root2));
            Assert.Equal(1, calls2);
        }

        [Fact]
        public void FaultHandlerLogsTheFaultThroughRuntimeFaultHandler()
        {
            var root = Root();
            var failing = new CodeActivity("failing");
            failing.ExecuteCode += (s, e) => { throw new InvalidOperationException("meter offline"); };
            root.Activities.Add(failing);
            var handlers = new FaultHandlersActivity("faults");
            // FaultType Exception catches any fault from the root's activities. The handler's
            // Fault is bound into the logger as its RuntimeException.
            var handler = new FaultHandlerActivity("onAny") { FaultType = typeof(Exception) };
            var logger = new RuntimeFaultHandlerActivity { Name = "log" };
            logger.SetBinding(RuntimeFaultHandlerActivity.RuntimeExceptionProperty, new ActivityBind("onAny", "Fault"));
            handler.Activities.Add(logger);
            handlers.Activities.Add(handler);
            root.Activities.Add(handlers);

            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // Trace output is captured in a string. The listener is removed in finally even if the
            // run throws.
            Trace.Listeners.Add(listener);
            try
            {
                Assert.Null(Host.Run(new WorkflowRuntime(), root));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            listener.Flush();
            // The logged line starts with the logger's name. Host.Run returns null, yet the root's
            // result is Faulted.
            Assert.Contains("log: The workflow failed: System.InvalidOperationException: meter offline", log.ToString());
            Assert.Equal(ActivityExecutionResult.Faulted, root.ExecutionResult);
        }

        [Fact]
        public void ValidatorsReportMisconfiguredActivities()
        {
            var root = Root();
            // A retry with zero attempts and no container should trip two checks. The source has
            // no connection string and a Rows-sourced parameter.
            root.Activities.Add(new RetrySequenceActivity { Name = "retry", MaxNumberOfAttempts = 0 });
            var source = new DatabaseSourceActivity { Name = "source", OutputTableName = "Data", Command = new DatabaseCommand("SELECT 1") };
            source.Command.Parameters.Add(new DatabaseParameter("p", DatabaseParameter.ParameterSource.Rows, null));
            root.Activities.Add(source);

            // Validation runs in CreateWorkflow, before anything executes, and all errors come
            // back together in one exception.
            var ex = Assert.Throws<WorkflowValidationFailedException>(() => new WorkflowRuntime().CreateWorkflow(root));

            var texts = new List<string>();
            foreach (ValidationError error in ex.Errors) texts.Add(error.PropertyName + ": " + error.ErrorText);
            // A rule on the whole activity has an empty property name, which gives the leading ":
            // ".
            Assert.Contains(": A retry sequence must hold exactly one retry activity container.", texts);
            Assert.Contains("MaxNumberOfAttempts: The maximum number of attempts must be greater than zero.", texts);
            Assert.Contains("ConnectionString: Property 'ConnectionString' is not set.", texts);
            Assert.Contains("Command: A parameter of a database source cannot take its value from the rows.", texts);
        }

        [Fact]
        public void DatabaseSourceFillsTheTableWithTheCommandsParameterAndChecksTheFields()
        {
            string connection = "Data Source=" + Path.Combine(folder, "source.db");
            Execute(connection, "CREATE TABLE readings (tag TEXT, value REAL)");
            Execute(connection, "INSERT INTO readings VALUES ('M1', 1.5)");
            Execute(connection, "INSERT INTO readings VALUES ('M2', 2.5)");
            // M3's NULL value is what the second case reads back.
            Execute(connection, "INSERT INTO readings VALUES ('M3', NULL)");

            // With a minimum of 2.0, only M2 (2.5) passes value > @minimum; M1 is 1.5, and M3's
            // NULL fails both conditions.
            DatabaseSourceActivity source = Source(connection, 2.0);
            var root = Root(Fields("source", new AdapterField("tag", typeof(string)), new AdapterField("value", typeof(double)) { AllowNulls = false }));
            root.Activities.Add(source);
            Assert.Null(Host.Run(new WorkflowRuntime(), root));
            // The table is named after the source's OutputTableName, Readings.
            DataTable table = source.OutputDataSet.Tables["Readings"];
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal("M2", table.Rows[0]["tag"]);
            Assert.Equal(2.5, table.Rows[0]["value"]);

            // A negative minimum also takes the NULL branch, so M3 comes back. Its null breaks
            // AllowNulls = false on value, and the run fails with a configuration error that names
            // the field.
            DatabaseSourceActivity nulls = Source(connection, -1.0);
            var root2 = Root(Fields("source", new AdapterField("tag", typeof(string)), new AdapterField("value", typeof(double)) { AllowNulls = false }));
            root2.Activities.Add(nulls);
            var error = Host.Run(new WorkflowRuntime(), root2);
            Assert.IsType<Torleren.Vellelia.Workflow.Common.Exceptions.ActivityConfigurationException>(error);
            Assert.Contains("value", error.Message);
        }

        static DatabaseSourceActivity Source(string connection, double minimum)
        {
            // @minimum appears twice in the query, and both uses take their value from one
            // Value-sourced parameter with a fixed value.
            var command = new DatabaseCommand("SELECT tag, value FROM readings WHERE value > @minimum OR (@minimum < 0 AND value IS NULL)");
            command.Parameters.Add(new DatabaseParameter("@minimum", DatabaseParameter.ParameterSource.Value, minimum));
            return new DatabaseSourceActivity { Name = "source", ConnectionString = connection, Command = command, DatabaseType = DatabaseType.MsSql, OutputTableName = "Readings", ServerCulture = "en-US" };
        }

        [Fact]
        public void AggregateEnergyForecastSumsEachHourThroughTheHostsService()
        {
            // The two readings in the 10 o'clock hour add up to 2 + 3 = 5, the first row's value.
            // The result holds two rows in all, the second with 7.
            var forecast = new DataTable();
            forecast.Columns.Add("time", typeof(DateTime));
            forecast.Columns.Add("value", typeof(double));
            forecast.Rows.Add(new DateTime(2024, 3, 1, 10, 15, 0), 2.0);
            forecast.Rows.Add(new DateTime(2024, 3, 1, 10, 45, 0), 3.0);
            forecast.Rows.Add(new DateTime(2024, 3, 1, 11, 30, 0), 5.0);
            forecast.Rows.Add(new DateTime(2024, 3, 1, 12, 30, 0), 7.0);
            var root = Root(Fields("forecast"));
            var aggregate = new AggregateEnergyForecastActivity { Name = "forecast", ForecastDataTable = forecast };
            root.Activities.Add(aggregate);
            var runtime = new WorkflowRuntime();
            // The service is registered on the runtime before the run, so the activity can reach
            // it while it executes.
            runtime.AddService(new AggregateEnergyForecastDataService());

            Assert.Null(Host.Run(runtime, root));

            DataTable hours = aggregate.AggregatedDataTable;
            Assert.Equal(2, hours.Rows.Count);
            // The first timestamp is the start of the 10 o'clock hour, converted from local time
            // to UTC.
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0).ToUniversalTime(), hours.Rows[0]["TimeStamp"]);
            Assert.Equal(5, hours.Rows[0]["Value"]);
            Assert.Equal(7, hours.Rows[1]["Value"]);
        }

        internal static void Execute(string connectionString, string sql)
        {
            // Opens a connection from the factory registered for DatabaseType.MsSql and runs a
            // single statement. The connection is closed when the using block ends.
            var factory = DbProviderFactories.GetFactory(DatabaseFactory.GetProviderName(DatabaseType.MsSql));
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (var command = connection.CreateCommand()) { command.CommandText = sql; command.ExecuteNonQuery(); }
            }
        }

        /// <summary>
        /// No Open call is needed: Fill opens the closed connection itself and closes it again
        /// afterwards.
        /// </summary>
        internal static DataTable Query(string connectionString, string sql)
        {
            var factory = DbProviderFactories.GetFactory(DatabaseFactory.GetProviderName(DatabaseType.MsSql));
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                var adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = connection.CreateCommand();
                adapter.SelectCommand.CommandText = sql;
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }
    }
}
