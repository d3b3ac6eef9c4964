using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Xml;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.WebServiceClients;
using Torleren.Vellelia.WebServiceClients.DataV200806;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>
    /// Stand-in for the Vellelia server's data service: holds the views it is given and the records submitted
    /// to it (one set id each), and reads them back through GetData.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DataService : IDataV200806
    {
        public class Record
        {
            public long SetId;
            public VelleliaModules Module;
            public string Location;
            public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        readonly List<KeyValuePair<string, View>> views = new List<KeyValuePair<string, View>>();
        public readonly List<Record> Records = new List<Record>();
        public readonly List<string> Submitted = new List<string>();

        public void AddView(VelleliaModules module, string location, string name, params ViewField[] fields)
        {
            views.Add(new KeyValuePair<string, View>(module + ":" + location, new View { name = name, Fields = fields }));
        }

        static void CheckCredentials(Credentials credentials)
        {
            if (credentials == null || (string.IsNullOrEmpty(credentials.Session) && string.IsNullOrEmpty(credentials.Username)))
                throw new FaultException("no credentials");
        }

        public GetViewsResponse GetViews(GetViewsRequest request)
        {
            CheckCredentials(request.Credentials);
            return new GetViewsResponse { Views = views.Where(v => v.Key == request.Module + ":" + request.ViewPoint).Select(v => v.Value).ToArray() };
        }

        public GetDataResponse GetData(GetDataRequest request)
        {
            CheckCredentials(request.Credentials);
            var document = new XmlDocument();
            lock (Records)
            {
                IEnumerable<Record> found = Records.Where(r => r.Module == request.View.Module && r.Location == request.Filter.Location);
                if (!string.IsNullOrEmpty(request.Filter.SamplePeriod))
                    found = found.Where(r => r.Fields.ContainsKey("SampleDateTime") && r.Fields["SampleDateTime"] == request.Filter.SamplePeriod);
                foreach (FilterEntry entry in request.Filter.Criteria ?? new FilterEntry[0])
                    found = found.Where(r => r.Fields.ContainsKey(entry.Name) && r.Fields[entry.Name] == entry.Value);
                Row[] rows = found.Select(r => new Row
                {
                    id = r.SetId.ToString(),
                    Any = r.Fields.Select(f => { XmlElement e = document.CreateElement(XmlConvert.EncodeName(f.Key)); e.InnerText = f.Value; return e; }).ToArray()
                }).ToArray();
                return new GetDataResponse { RowSets = new[] { new RowSet { Rows = rows } } };
            }
        }

        public SubmitDataResponse SubmitData(SubmitDataRequest request)
        {
            CheckCredentials(request.Credentials);
            var results = new List<DataSubmissionResult>();
            lock (Records)
            {
                foreach (SubmitDataRecord submitted in request.SubmitDataRecords)
                {
                    Record record;
                    if (submitted.MergeCriteria != null && submitted.MergeCriteria.SetId > 0)
                    {
                        record = Records.FirstOrDefault(r => r.SetId == submitted.MergeCriteria.SetId);
                        if (record == null) throw new FaultException("no record " + submitted.MergeCriteria.SetId);
                    }
                    else
                    {
                        record = new Record { SetId = Records.Count + 1, Module = submitted.Module, Location = submitted.Location };
                        Records.Add(record);
                    }
                    foreach (Field field in submitted.Fields) record.Fields[field.Name] = field.Value;
                    Submitted.Add(record.SetId + ":" + string.Join(",", submitted.Fields.Select(f => f.Name)));
                    results.Add(new DataSubmissionResult { SetId = record.SetId });
                }
            }
            return new SubmitDataResponse { DataSubmissionResults = results.ToArray() };
        }
    }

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
            var service = new DataService();
            service.AddView(VelleliaModules.Planning, "Site.Line1", "Batches", new ViewField { displayName = "Batch" }, new ViewField { displayName = "Operator", readOnly = true });
            var host = new ServiceHost(service, new Uri("http://localhost:18734/Vellelia/DataV200806"));
            host.AddServiceEndpoint(typeof(IDataV200806), new BasicHttpBinding(), "");
            OwnThread.Run(host.Open);
            try
            {
                var start = new DateTime(2024, 3, 1, 6, 0, 0, DateTimeKind.Utc);
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 10.0, start, "ann" }, new object[] { "B2", 20.0, start, DBNull.Value })))));
                Assert.Equal(new[] { "1:Batch,Quantity,Start,Operator", "2:Batch,Quantity,Start,Operator" }, service.Submitted);
                Assert.Equal("2024-03-01T06:00:00Z", service.Records[0].Fields["Start"]);
                Assert.Equal("shift", service.Records[1].Fields["Operator"]);

                // B1 is found by its Batch: only the changed quantity is sent (Operator is read-only in the view); B3 is new.
                service.Submitted.Clear();
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 12.5, start, "bob" }, new object[] { "B3", 5.0, start, "cy" })))));
                Assert.Equal(new[] { "1:Quantity", "3:Batch,Quantity,Start,Operator" }, service.Submitted);
                Assert.Equal("12.5", service.Records[0].Fields["Quantity"]);
                Assert.Equal("ann", service.Records[0].Fields["Operator"]);

                // A SetId column names the record itself: B2 is renamed in record 2. The new name matches no
                // stored record, so every value but the read-only one is sent.
                service.Submitted.Clear();
                Assert.Null(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(true, new object[] { 2L, "B2a", 20.0, start, "dee" })))));
                Assert.Equal(new[] { "2:Batch,Quantity,Start" }, service.Submitted);
                Assert.Equal("B2a", service.Records[1].Fields["Batch"]);
                Assert.Equal("shift", service.Records[1].Fields["Operator"]);
                Assert.Equal(3, service.Records.Count);

                // Two records matching the filter make the merge ambiguous.
                service.Records[2].Fields["Batch"] = "B1";
                Assert.IsType<Torleren.Vellelia.Workflow.Common.Exceptions.MergeDataException>(Host.Run(new WorkflowRuntime(), Root(Submit(Batches(false, new object[] { "B1", 1.0, start, "x" })))));
            }
            finally
            {
                OwnThread.Run(host.Close);
            }
        }

        [Fact]
        public void ValidatorReportsAMisconfiguredSubmitData()
        {
            var root = Root(new SubmitDataActivity { Name = "submit", Username = "operator", CheckForRecordUpdate = true, InputType = IOType.XmlDocument });

            var ex = Assert.Throws<WorkflowValidationFailedException>(() => new WorkflowRuntime().CreateWorkflow(root));

            var names = ex.Errors.Cast<ValidationError>().Select(e => e.PropertyName).ToList();
            Assert.Equal(new[] { "Password", "Location", "Module", "FilterColumns", "InputType" }, names.Where(n => n != "").ToArray());
        }
    }
}
