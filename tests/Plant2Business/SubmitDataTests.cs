/*
 * Runs a SubmitDataActivity inside a workflow root and checks the records the Services helper
 * stores as XML, one record element per row with a setId attribute, against the view definition
 * given to it. Root wraps the activity in a web-service Plant2BusinessActivity with four adapter
 * fields; Batches builds the input table, with an optional leading SetId column; Submit turns on
 * CheckForRecordUpdate with Batch as the filter column. A successful run gives null from Host.Run,
 * a failed one the exception raised. Records flattens each stored record into
 * "setId:Batch:Quantity:Operator".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Xml;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Torleren.Vellelia.Plant2Business.Mapping;
using Xunit;

namespace Plant2Business.Tests
{
    public class SubmitDataTests
    {
        static Plant2BusinessActivity Root(SubmitDataActivity submit)
        {
            var fields = new AdapterFieldCollection(submit.Name)
            {
                new AdapterField("Batch", typeof(string)), new AdapterField("Quantity", typeof(double)),
                new AdapterField("Start", typeof(DateTime)), new AdapterField("Operator", typeof(string)) { AllowNulls = false, DefaultValue = "shift" }
            };
            var root = new Plant2BusinessActivity { IntegrationMode = IntegrationMode.WebService, AdapterFieldCollectionList = new List<AdapterFieldCollection> { fields }, FieldMappingCollectionList = new List<FieldMappingCollection>() };
            root.Activities.Add(submit);
            return root;
        }

        static DataSet Batches(bool withSetId, params object[][] rows)
        {
            var data = new DataSet();
            DataTable table = data.Tables.Add("Data");
            // Rows are added by position, so the SetId column, when present, has to come first to
            // line up with the row arrays.
            if (withSetId) table.Columns.Add("SetId", typeof(long));
            table.Columns.Add("Batch", typeof(string));
            table.Columns.Add("Quantity", typeof(double));
            table.Columns.Add("Start", typeof(DateTime));
            table.Columns.Add("Operator", typeof(string));
            foreach (object[] row in rows) table.Rows.Add(row);
            return data;
        }

        static SubmitDataActivity Submit(DataSet data)
        {
            return new SubmitDataActivity { Name = "submit", Username = "operator", Password = "secret", Location = "Site.Line1", Module = "Planning",
                CheckForRecordUpdate = true, FilterColumns = new List<string> { "Batch" }, InputDataSet = data };
        }

        [Fact]
        public void SubmitDataInsertsNewRecordsAndMergesByFilterColumnsOrSetId()
        {
            using (var services = new Services("<view module='Planning' location='Site.Line1' name='Batches'><field name='Batch' /><field name='Operator' readOnly='true' /></view>"))
            {
                var start = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 10.0, start, "ann" }, new object[] { "B2", 20.0, start, DBNull.Value })))));
                // setIds count from 1 in insert order, and the second row's null Operator became
                // the default.
                Assert.Equal(new[] { "1:B1:10:ann", "2:B2:20:shift" }, Records(services));
                // start is UTC, so the stored text ends in Z.
                Assert.Equal(new[] { "2024-03-01T06:00:00Z" }, services.Values("record[@module='Planning' and @location='Site.Line1' and @setId='1']/field[@name='Start']"));

                // B1 is found by its Batch and merged: the quantity changes, Operator is read-only in the view; B3 is new.
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 12.5, start, "bob" }, new object[] { "B3", 5.0, start, "cy" })))));
                // Quantity 10 becomes 12.5 but Operator keeps its first value, because the view
                // marks it read-only.
                Assert.Equal(new[] { "1:B1:12.5:ann", "2:B2:20:shift", "3:B3:5:cy" }, Records(services));

                // A SetId column names the record itself: B2 is renamed in record 2, its read-only Operator kept.
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(true, new object[] { 2L, "B2a", 20.0, start, "dee" })))));
                Assert.Equal(new[] { "1:B1:12.5:ann", "2:B2a:20:shift", "3:B3:5:cy" }, Records(services));

                // Two records matching the filter make the merge ambiguous.
                XmlElement data = services.Data;
                // Edits the stored XML so records 1 and 3 both have Batch B1, and saves it so the
                // next run reads the change.
                data.SelectSingleNode("record[@setId='3']/field[@name='Batch']").InnerText = "B1";
                data.OwnerDocument.Save(services.DataFile);
                // The merge failure comes back as the run's result rather than escaping the test.
                Assert.IsType<Torleren.Vellelia.Workflow.Common.Exceptions.MergeDataException>(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 1.0, start, "x" })))));
            }
        }

        [Fact]
        public void SubmitDataOfAViewSubmitsOnlyTheRowsTheViewShows()
        {
            using (var services = new Services("<view module='Planning' location='Site.Line1' name='Batches'><field name='Batch' /></view>"))
            {
                var start = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
                DataTable table = Batches(false, new object[] { "B1", 10.0, start, "ann" }, new object[] { "B2", 20.0, start, "bob" }).Tables["Data"];
                // No DataSet is given; the rows come only from the view, whose filter drops B2.
                SubmitDataActivity submit = Submit(null);
                submit.InputType = IOType.DataView;
                submit.InputDataView = new DataView(table) { RowFilter = "Batch <> 'B2'" };
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(submit)));
                Assert.Equal(new[] { "1:B1:10:ann" }, Records(services));
            }
        }

        [Fact]
        public void SubmitDataRaisesInsertedForANewRecordAndUpdatedForAMergedOne()
        {
            using (var services = new Services("<view module='Planning' location='Site.Line1' name='Batches'><field name='Batch' /></view>"))
            {
                var start = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
                var events = new List<string>();
                SubmitDataActivity submit = Submit(Batches(false, new object[] { "B1", 10.0, start, "ann" }));
                submit.InsertedData += (s, e) => events.Add("inserted");
                submit.UpdatedData += (s, e) => events.Add("updated");
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(submit)));
                // A new activity each run, so each run's handlers are attached once: the first run
                // inserts B1, the second matches it by Batch and updates.
                submit = Submit(Batches(false, new object[] { "B1", 12.5, start, "ann" }));
                submit.InsertedData += (s, e) => events.Add("inserted");
                submit.UpdatedData += (s, e) => events.Add("updated");
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(submit)));
                Assert.Equal(new[] { "inserted", "updated" }, events);
            }
        }

        static string[] Records(Services services)
        {
            return services.Data.SelectNodes("record").Cast<XmlElement>().Select(r => r.GetAttribute("setId") + ":" +
                string.Join(":", new[] { "Batch", "Quantity", "Operator" }.Select(f => r.SelectSingleNode("field[@name='" + f + "']").InnerText))).ToArray();
        }

        [Fact]
        public void ValidatorReportsAMisconfiguredSubmitData()
        {
            // Sets no Password, Location, Module or FilterColumns although CheckForRecordUpdate is
            // on, and picks the XmlDocument input type without any input; each becomes a
            // validation error on that property.
            var root = Root(new SubmitDataActivity { Name = "submit", Username = "operator", CheckForRecordUpdate = true, InputType = IOType.XmlDocument });

            var ex = Assert.Throws<WorkflowValidationFailedException>(() => new WorkflowRuntime().CreateWorkflow(root));

            var names = ex.Errors.Cast<ValidationError>().Select(e => e.PropertyName).ToList();
            // Errors with an empty property name are skipped; the rest must come in this order.
            Assert.Equal(new[] { "Password", "Location", "Module", "FilterColumns", "InputType" }, names.Where(n => n != "").ToArray());
        }
    }
}
