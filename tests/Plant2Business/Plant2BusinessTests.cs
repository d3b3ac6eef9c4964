using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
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

        public Plant2BusinessTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        static Plant2BusinessActivity Root(params AdapterFieldCollection[] adapters)
        {
            return new Plant2BusinessActivity
            {
                IntegrationMode = IntegrationMode.WebService,
                AdapterFieldCollectionList = new List<AdapterFieldCollection>(adapters),
                FieldMappingCollectionList = new List<FieldMappingCollection>()
            };
        }

        static AdapterFieldCollection Fields(string adapter, params AdapterField[] fields)
        {
            var collection = new AdapterFieldCollection(adapter);
            foreach (var f in fields) collection.Add(f);
            return collection;
        }

        static T Bound<T>(T activity, DependencyProperty property, string source, string path) where T : Activity
        {
            activity.SetBinding(property, new ActivityBind(source, path));
            return activity;
        }

        [Fact]
        public void CsvImportTransformAndDatabaseDestinationWriteEachRow()
        {
            string csv = Path.Combine(folder, "readings.csv");
            File.WriteAllText(csv, "Meter,Reading,Ignored\nM1,12.5,x\nM2,7,y\n");
            string db = Path.Combine(folder, "plant.db");
            string connection = "Data Source=" + db;
            Execute(connection, "CREATE TABLE readings (tag TEXT, value REAL)");

            var root = Root(
                Fields("csv", new AdapterField("Meter", typeof(string)), new AdapterField("Reading", typeof(string))),
                Fields("db", new AdapterField("Tag", typeof(string)), new AdapterField("Value", typeof(double)) { AllowNulls = false }));
            var mapping = new FieldMappingCollection("transform") { new FieldMapping("Meter", "Tag"), new FieldMapping("Reading", "Value") };
            root.FieldMappingCollectionList.Add(mapping);
            root.Activities.Add(new CSVImportActivity { Name = "csv", FilePath = csv, HeaderRow = true, SeparationCharacter = ',', OutputType = IOType.DataSet, OutputTableName = "Data", FileCulture = "en-US" });
            root.Activities.Add(Bound(new SchemaTransformActivity { Name = "transform", Source = "csv", Target = "db", InputType = IOType.DataSet, InputTableName = "Data", OutputType = IOType.DataView, OutputCulture = "en-US" },
                SchemaTransformActivity.InputDataSetProperty, "csv", "OutputDataSet"));
            var command = new DatabaseCommand("INSERT INTO readings (tag, value) VALUES (@Tag, @Value)");
            command.Parameters.Add(new DatabaseParameter("Tag", DatabaseParameter.ParameterSource.Column, null));
            command.Parameters.Add(new DatabaseParameter("Value", DatabaseParameter.ParameterSource.Column, null));
            root.Activities.Add(Bound(new DatabaseDestinationActivity { Name = "db", InputType = IOType.DataView, ConnectionString = connection, Command = command, DatabaseType = DatabaseType.MsSql, WrapUpdateInTransaction = true, ServerCulture = "en-US" },
                DatabaseDestinationActivity.InputDataViewProperty, "transform", "OutputDataView"));

            Assert.Null(Host.Run(new WorkflowRuntime(), root));

            DataTable rows = Query(connection, "SELECT tag, value FROM readings ORDER BY tag");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("M1", rows.Rows[0]["tag"]);
            Assert.Equal(12.5, Convert.ToDouble(rows.Rows[0]["value"]));
            Assert.Equal(7.0, Convert.ToDouble(rows.Rows[1]["value"]));
        }

        internal static void Execute(string connectionString, string sql)
        {
            var factory = DbProviderFactories.GetFactory(DatabaseFactory.GetProviderName(DatabaseType.MsSql));
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (var command = connection.CreateCommand()) { command.CommandText = sql; command.ExecuteNonQuery(); }
            }
        }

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
