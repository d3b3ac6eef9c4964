// Stand-in for the data web service (DataV200806) of a Vellelia server (another program of the
// product): answers the views configured in the data file for a module and location, reads the
// records stored there through a filter, and inserts or merges (by set id) the records submitted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Torleren.Vellelia.WebServiceClients;
using Torleren.Vellelia.WebServiceClients.DataV200806;

namespace Plant2BusinessServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
	public sealed class DataService : IDataV200806
	{
		readonly ServiceData data;

		public DataService(ServiceData data)
		{
			this.data = data;
		}

		static void check(XmlElement d, Credentials credentials)
		{
			if (credentials == null)
				throw new UnauthorizedAccessException("No credentials");
			ServiceData.CheckCredentials(d, credentials.Username, credentials.Password, credentials.Session);
		}

		static IEnumerable<XmlElement> elements(XmlElement d, string name, VelleliaModules module, string location)
		{
			return d.SelectNodes(name).Cast<XmlElement>()
				.Where(e => e.GetAttribute("module") == module.ToString() && e.GetAttribute("location") == location);
		}

		static Dictionary<string, string> fields(XmlElement record)
		{
			return record.SelectNodes("field").Cast<XmlElement>().ToDictionary(f => f.GetAttribute("name"), f => f.InnerText);
		}

		public GetViewsResponse GetViews(GetViewsRequest request)
		{
			return this.data.Read(d =>
			{
				check(d, request.Credentials);
				return new GetViewsResponse
				{
					Views = elements(d, "view", request.Module, request.ViewPoint).Select(v => new View
					{
						name = v.GetAttribute("name"),
						Fields = v.SelectNodes("field").Cast<XmlElement>().Select(f => new ViewField
						{
							displayName = f.GetAttribute("name"),
							readOnly = f.GetAttribute("readOnly") == "true"
						}).ToArray()
					}).ToArray()
				};
			});
		}

		public GetDataResponse GetData(GetDataRequest request)
		{
			return this.data.Read(d =>
			{
				check(d, request.Credentials);
				Filter filter = request.Filter;
				var criteria = new List<FilterEntry>(filter.Criteria ?? new FilterEntry[0]);
				if (!string.IsNullOrEmpty(filter.SamplePeriod))
					criteria.Add(new FilterEntry { Name = "SampleDateTime", Value = filter.SamplePeriod });
				var rows = new List<Row>();
				foreach (XmlElement record in elements(d, "record", request.View.Module, filter.Location))
				{
					Dictionary<string, string> values = fields(record);
					string value;
					if (criteria.All(c => values.TryGetValue(c.Name, out value) && value == c.Value))
						rows.Add(new Row
						{
							id = record.GetAttribute("setId"),
							Any = values.Select(f => { XmlElement e = d.OwnerDocument.CreateElement(XmlConvert.EncodeName(f.Key)); e.InnerText = f.Value; return e; }).ToArray()
						});
				}
				return new GetDataResponse { RowSets = new[] { new RowSet { Rows = rows.ToArray() } } };
			});
		}

		public SubmitDataResponse SubmitData(SubmitDataRequest request)
		{
			return this.data.Change(d =>
			{
				check(d, request.Credentials);
				var results = new List<DataSubmissionResult>();
				foreach (SubmitDataRecord submitted in request.SubmitDataRecords)
				{
					XmlElement record;
					if (submitted.MergeCriteria != null && submitted.MergeCriteria.SetId > 0)
					{
						string setId = submitted.MergeCriteria.SetId.ToString();
						record = d.SelectNodes("record").Cast<XmlElement>().FirstOrDefault(r => r.GetAttribute("setId") == setId);
						if (record == null)
							throw new InvalidOperationException("No record " + setId);
					}
					else
					{
						long next = d.SelectNodes("record").Cast<XmlElement>().Select(r => long.Parse(r.GetAttribute("setId"))).DefaultIfEmpty(0).Max() + 1;
						record = ServiceData.Add(d, "record", "setId", next.ToString(), "module", submitted.Module.ToString(), "location", submitted.Location);
					}
					foreach (Field field in submitted.Fields)
					{
						XmlElement element = record.SelectNodes("field").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("name") == field.Name)
							?? ServiceData.Add(record, "field", "name", field.Name);
						element.InnerText = field.Value ?? "";
					}
					results.Add(new DataSubmissionResult { SetId = long.Parse(record.GetAttribute("setId")) });
				}
				return new SubmitDataResponse { DataSubmissionResults = results.ToArray() };
			});
		}
	}
}
