// Stand-in for the runtime data web service of a Vellelia server (another program of the product):
// stores the samples written to an item property in the data file. The samples of a collection
// replace those of the same property and kind stored from its first sample up to its End.
using System;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Torleren.Vellelia.WebServiceClients.RuntimeData;

namespace Plant2BusinessServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
	public sealed class RuntimeDataService : IRuntimeData
	{
		readonly ServiceData data;

		public RuntimeDataService(ServiceData data)
		{
			this.data = data;
		}

		public WriteSamplesResponse WriteSamples(WriteSamplesRequest request)
		{
			this.data.Change(d =>
			{
				ServiceData.CheckCredentials(d, request.Credentials.Username, request.Credentials.Password, request.Credentials.Session);
				for (int i = 0; i < request.SampleCollections.Count; i++)
					write(d, request.ItemPropertyNames[i], request.SampleCollections[i]);
				return true;
			});
			return new WriteSamplesResponse();
		}

		static void write(XmlElement d, ItemPropertyName name, SampleCollection samples)
		{
			if (samples.Samples.Length == 0)
				return;
			DateTime start = samples.Samples[0].TimeStamp.ToUniversalTime();
			DateTime end = samples.End.ToUniversalTime();
			string type = samples.SampleTypeCode.ToString();
			foreach (XmlElement stored in d.SelectNodes("sample").Cast<XmlElement>().ToList())
			{
				DateTime time = XmlConvert.ToDateTime(stored.GetAttribute("time"), XmlDateTimeSerializationMode.Utc);
				if (stored.GetAttribute("item") == name.ItemFullName && stored.GetAttribute("property") == name.PropertyName &&
					stored.GetAttribute("type") == type && time >= start && time < end)
					d.RemoveChild(stored);
			}
			foreach (Sample sample in samples.Samples)
				ServiceData.Add(d, "sample", "item", name.ItemFullName, "property", name.PropertyName, "type", type,
					"time", XmlConvert.ToString(sample.TimeStamp.ToUniversalTime(), XmlDateTimeSerializationMode.Utc),
					"value", sample.Value, "quality", sample.Quality.ToString());
		}
	}
}
