using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;

using Torleren.Vellelia.Controls.DataHelper;
using Torleren.Vellelia.Controls.Resources;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Fetches the data of the dashboard instruments from the Metrics web service. One instance
	/// serves every instrument of the process. It logs in once per server, user and password through the
	/// General web service and shares that session among the instruments; the session ends when
	/// the last instrument registered for it is deregistered. Failures are shown as the
	/// instrument's error message.
	/// </summary>
	public sealed class InstrumentDataProvider
	{
		/// <summary>
		/// What an instrument asks for (module, view, KPI path, periods, which values) and what it
		/// gets back (samples and KPI settings).
		/// </summary>
		public struct InstrumentDataParameters
		{
			public string ModuleName;
			public string ViewName;
			public string GroupBy;
			public string LocationPath;
			public string SamplePeriod;
			public InstrumentValueCollection Samples;
			public KPISettingsValue KpiSettings;
			public bool ShowTrendDirection;
			public bool ShowTarget;
			public bool ShowBudget;
		}

		private sealed class Session
		{
			public string Guid;
			public string MetricsUrl;
		}

		private const string velleliaNamespace = "http://vellelia.torleren.com";
		private static readonly InstrumentDataProvider instance = new InstrumentDataProvider();

		// "server|user|password" to Session, and each registered instrument to its key.
		private readonly Hashtable sessions = new Hashtable();
		private readonly Hashtable registered = new Hashtable();

		private InstrumentDataProvider() { }

		public static InstrumentDataProvider Instance
		{
			get { return instance; }
		}

		public void Register(InstrumentData control)
		{
			lock (this.sessions)
				this.registered[control] = sessionKey(control);
		}

		/// <summary>
		/// Forgets the instrument; when it was the last one of its session, logs the session out.
		/// </summary>
		public void Deregister(InstrumentData control)
		{
			Session session = null;
			lock (this.sessions)
			{
				string key = (string)this.registered[control];
				if (key == null)
					return;
				this.registered.Remove(control);
				if (!this.registered.ContainsValue(key))
				{
					session = (Session)this.sessions[key];
					this.sessions.Remove(key);
				}
			}

			if (session != null)
			{
				try
				{
					createMetricsClient(session).CoreLogout(session.Guid);
				}
				catch (Exception)
				{
					// The server ends sessions on its own as well.
				}
			}
		}

		/// <summary>
		/// Copies the request part of the parameters (requestOnly true: module, view, periods,
		/// path and the values asked for) or the result part (false: samples and KPI settings).
		/// </summary>
		public static void CopyInstrumentDataParameters(InstrumentDataParameters source, ref InstrumentDataParameters target, bool requestOnly)
		{
			if (requestOnly)
			{
				target.ModuleName = source.ModuleName;
				target.ViewName = source.ViewName;
				target.GroupBy = source.GroupBy;
				target.LocationPath = source.LocationPath;
				target.SamplePeriod = source.SamplePeriod;
				target.ShowTrendDirection = source.ShowTrendDirection;
				target.ShowTarget = source.ShowTarget;
				target.ShowBudget = source.ShowBudget;
			}
			else
			{
				target.Samples = source.Samples;
				target.KpiSettings = source.KpiSettings;
			}
		}

		/// <summary>
		/// Fills the samples and KPI settings of every slot. With more than one slot (OEE: the
		/// main KPI, then its components) the components' current samples become the items of the
		/// main KPI's current sample.
		/// </summary>
		public void GetControlData(InstrumentData control, ref InstrumentDataParameters[] parameters)
		{
			try
			{
				for (int i = 0; i < parameters.Length; i++)
					fetch(control, ref parameters[i]);

				InstrumentValueCollection main = parameters[0].Samples;
				if (parameters.Length > 1 && main.Count > 0)
				{
					InstrumentValueCollection items = new InstrumentValueCollection();
					for (int i = 1; i < parameters.Length; i++)
						if (parameters[i].Samples.Count > 0)
							items.Add(parameters[i].Samples[parameters[i].Samples.Count - 1]);
					main[main.Count - 1].SampleItems = items;
				}
			}
			catch (Exception ex)
			{
				// Unreachable server, fault, refused login or a reply that cannot be read.
				control.Message = new Message(MessageType.Error,
					string.Format(Strings.Torleren_Vellelia_Controls_MultiLangString_5, control.KPIName), ex.Message);
			}
		}

		/// <summary>
		/// The component KPI paths of the instrument's KPI. Never null, so that OEE, which asks
		/// again for a null answer, stops after one request.
		/// </summary>
		public string[] GetKPIComponents(InstrumentData control)
		{
			string path = control.LocationPath;
			try
			{
				string xml = call(control, delegate(Metrics.WebServiceBinding metrics, string guid)
				{
					return metrics.GetKPIComponents(guid, path);
				});
				string[] components = GetKPIComponentsHelper.GetKPIComponents(xml);
				return components != null ? components : new string[0];
			}
			catch (Exception ex)
			{
				// Unreachable server, fault, refused login or a reply that cannot be read.
				control.Message = new Message(MessageType.Error,
					string.Format(Strings.Torleren_Vellelia_Controls_MultiLangString_5, control.KPIName), ex.Message);
				return new string[0];
			}
		}

		#region Implementation

		private delegate string Operation(Metrics.WebServiceBinding metrics, string guid);

		private void fetch(InstrumentData control, ref InstrumentDataParameters parameters)
		{
			string path = parameters.LocationPath;
			string module = parameters.ModuleName;
			string view = parameters.ViewName;

			Hashtable filter = new Hashtable();
			filter["LocationPath"] = path;
			filter["GroupBy"] = parameters.GroupBy;
			filter["SamplePeriod"] = parameters.SamplePeriod;
			string filterXml = FilterHelper.ToFilterXml(filter);

			string settingsXml = call(control, delegate(Metrics.WebServiceBinding metrics, string guid)
			{
				return metrics.GetKPISettings(guid, path);
			});
			string dataXml = call(control, delegate(Metrics.WebServiceBinding metrics, string guid)
			{
				return metrics.GetData(guid, module, view, filterXml);
			});

			KPISettingsValue settings = new GetKPISettingsHelper(settingsXml).KPISettings;
			InstrumentValueCollection samples = readSamples(dataXml, parameters);
			if (parameters.ShowTrendDirection)
				setTrendDirection(samples);

			parameters.KpiSettings = settings;
			parameters.Samples = samples;
		}

		/// <summary>
		/// Runs an operation with the instrument's session. A cached session may have ended on
		/// the server: then it logs in again once and repeats the operation.
		/// </summary>
		private string call(InstrumentData control, Operation operation)
		{
			bool fresh;
			Session session = getSession(control, out fresh);
			try
			{
				return operation(createMetricsClient(session), session.Guid);
			}
			catch (SoapException)
			{
				if (fresh)
					throw;
				lock (this.sessions)
					this.sessions.Remove(sessionKey(control));
				session = getSession(control, out fresh);
				return operation(createMetricsClient(session), session.Guid);
			}
		}

		/// <summary>
		/// The cached session of the instrument's server, user and password, or a new one from the General
		/// service's Login. A server that cannot be reached is tried MaxLoginRetries times.
		/// </summary>
		private Session getSession(InstrumentData control, out bool fresh)
		{
			string key = sessionKey(control);
			lock (this.sessions)
			{
				Session cached = (Session)this.sessions[key];
				fresh = cached == null;
				if (cached != null)
					return cached;
			}

			General.WebServiceBinding general = new General.WebServiceBinding();
			general.Url = serviceUrl(general.Url, control.ServerName, "general");

			string loginXml = null;
			for (int attempt = 1; loginXml == null; attempt++)
			{
				try
				{
					loginXml = general.Login(control.UserName, control.Password);
				}
				catch (WebException)
				{
					if (attempt >= control.MaxLoginRetries)
						throw;
				}
			}

			Session session = new Session();
			session.Guid = LoginHelper.ExtractLoginGuidFromXML(loginXml);
			session.MetricsUrl = serviceUrl(general.Url, control.ServerName, "metrics");
			lock (this.sessions)
				this.sessions[key] = session;
			return session;
		}

		private static Metrics.WebServiceBinding createMetricsClient(Session session)
		{
			Metrics.WebServiceBinding metrics = new Metrics.WebServiceBinding();
			metrics.Url = session.MetricsUrl;
			return metrics;
		}

		private static string sessionKey(InstrumentData control)
		{
			return control.ServerName + "|" + control.UserName + "|" + control.Password;
		}

		/// <summary>
		/// The address of a service beside the General service's default address: the server
		/// name ("host" or "host:port") replaces its host (and port), the service name its last
		/// path segment. For example "plant1:8080" and "metrics" give
		/// http://plant1:8080/b1/metrics.
		/// </summary>
		private static string serviceUrl(string defaultUrl, string serverName, string service)
		{
			UriBuilder url = new UriBuilder(defaultUrl);
			if (!string.IsNullOrEmpty(serverName))
			{
				string[] hostAndPort = serverName.Split(':');
				url.Host = hostAndPort[0];
				if (hostAndPort.Length > 1)
					url.Port = int.Parse(hostAndPort[1], CultureInfo.InvariantCulture);
			}
			url.Path = url.Path.Substring(0, url.Path.LastIndexOf('/') + 1) + service;
			return url.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Reads the samples of a data document:
		/// &lt;data&gt;&lt;sample axis=".." timestamp=".."&gt;&lt;value/&gt;&lt;target/&gt;&lt;budget/&gt;&lt;/sample&gt;..&lt;/data&gt;
		/// in the Vellelia namespace, oldest first. Target and budget are read when asked for.
		/// </summary>
		private static InstrumentValueCollection readSamples(string dataXml, InstrumentDataParameters parameters)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(dataXml);
			XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
			xnm.AddNamespace("vellelia", velleliaNamespace);

			XmlNode dataNode = doc.SelectSingleNode("vellelia:data", xnm);
			if (dataNode == null)
				throw new XmlException("Not a valid data document");

			InstrumentValueCollection samples = new InstrumentValueCollection();
			foreach (XmlElement sampleNode in dataNode.SelectNodes("vellelia:sample", xnm))
			{
				InstrumentValue sample = new InstrumentValue(
					GetKPISettingsHelper.SafeConvertDouble(sampleNode["value"].InnerText));
				sample.Axis = sampleNode.GetAttribute("axis");
				string timestamp = sampleNode.GetAttribute("timestamp");
				if (timestamp.Length > 0)
					sample.Timestamp = XmlConvert.ToDateTime(timestamp, XmlDateTimeSerializationMode.Local);
				if (parameters.ShowTarget && sampleNode["target"] != null)
					sample.Target = GetKPISettingsHelper.SafeConvertDouble(sampleNode["target"].InnerText);
				if (parameters.ShowBudget && sampleNode["budget"] != null)
					sample.Budget = GetKPISettingsHelper.SafeConvertDouble(sampleNode["budget"].InnerText);
				samples.Add(sample);
			}
			return samples;
		}

		/// <summary>
		/// Sets the trend direction of the current (last) sample: the angle, in radians, of the
		/// least-squares line through the sample values, one unit per sample. It stays NaN with
		/// fewer than two numeric samples.
		/// </summary>
		private static void setTrendDirection(InstrumentValueCollection samples)
		{
			double n = 0, sumX = 0, sumY = 0, sumXY = 0, sumXX = 0;
			for (int i = 0; i < samples.Count; i++)
			{
				double y = samples[i].Value;
				if (double.IsNaN(y) || double.IsInfinity(y))
					continue;
				n++;
				sumX += i;
				sumY += y;
				sumXY += i * y;
				sumXX += (double)i * i;
			}

			if (n >= 2 && samples.Count > 0)
			{
				double slope = (n * sumXY - sumX * sumY) / (n * sumXX - sumX * sumX);
				samples[samples.Count - 1].TrendDirection = Math.Atan(slope);
			}
		}

		#endregion
	}
}
