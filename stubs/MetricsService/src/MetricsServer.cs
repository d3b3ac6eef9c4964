// Stand-in for the Metrics web service and the General web service's login, other programs of
// the product. It answers the SOAP (RPC) operations that the dashboard controls call, computed
// from a data file that is read again for every request:
//
//   <metrics>
//     <user name="operator" password="secret" />
//     <kpi path="Plant.Line1.OEE" title="OEE" units="%" format="##0.0EU" minimum="0" maximum="100"
//          step="20" minorStep="5" components="Plant.Line1.Availability,Plant.Line1.Quality">
//       <threshold name="Poor" color="16711680">0</threshold>
//       <reading time="2026-12-13T06:10:00" value="71.5" target="85" budget="80" />
//     </kpi>
//   </metrics>
//
// General: Login(username, password) gives a session. Metrics: GetKPISettings, GetKPIComponents,
// GetData (readings averaged per Hour or Day, the last N periods of "Last N ...") and CoreLogout.
// Unknown users, sessions and KPIs are answered with a SOAP fault.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace MetricsService
{
	public sealed class MetricsServer : IDisposable
	{
		const string Vellelia = "http://vellelia.torleren.com";
		const string SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";

		readonly string dataFile;
		readonly HttpListener listener = new HttpListener();
		readonly Hashtable sessions = Hashtable.Synchronized(new Hashtable());

		public MetricsServer(string dataFile)
		{
			this.dataFile = dataFile;
		}

		/// <summary>Serves http://serverName/b1/ ("host:port").</summary>
		public void Start(string serverName)
		{
			this.listener.Prefixes.Add("http://" + serverName + "/b1/");
			this.listener.Start();
			Thread thread = new Thread(serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			try { this.listener.Close(); } catch (ObjectDisposedException) { }
		}

		void serve()
		{
			while (this.listener.IsListening)
			{
				HttpListenerContext context;
				try { context = this.listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(delegate { answer(context); });
			}
		}

		void answer(HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
				ns.AddNamespace("soap", SoapEnvelope);
				XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
				List<string> args = new List<string>();
				foreach (XmlNode node in call.ChildNodes)
					if (node is XmlElement)
						args.Add(node.InnerText);

				string service = context.Request.Url.AbsolutePath.TrimEnd('/');
				service = service.Substring(service.LastIndexOf('/') + 1);
				string result = invoke(service, call.LocalName, args.ToArray());
				body = "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\">" +
					(result == null ? "" : "<return xmlns=\"\">" + escape(result) + "</return>") +
					"</" + call.LocalName + "Response>";
			}
			catch (Exception ex)
			{
				status = 500;
				body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + escape(ex.Message) +
					"</faultstring></soap:Fault>";
			}

			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" +
				SoapEnvelope + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		string invoke(string service, string operation, string[] args)
		{
			XmlDocument data = new XmlDocument();
			data.Load(this.dataFile);

			if (service == "general" && (operation == "Login" || operation == "Login1"))
				return login(data, args[0], args[1]);
			if (service != "metrics")
				throw new InvalidOperationException("Unknown operation " + service + "/" + operation);

			if (!this.sessions.ContainsKey(args[0]))
				throw new InvalidOperationException("Session " + args[0] + " is not logged in");

			switch (operation)
			{
				case "CoreLogout":
					this.sessions.Remove(args[0]);
					return null;
				case "GetKPISettings":
					return settings(kpi(data, args[1]));
				case "GetKPIComponents":
					return components(kpi(data, args[1]));
				case "GetData":
					return samples(data, args[3]);
			}
			throw new InvalidOperationException("Unknown operation " + service + "/" + operation);
		}

		string login(XmlDocument data, string user, string password)
		{
			foreach (XmlElement u in data.SelectNodes("/metrics/user"))
			{
				if (u.GetAttribute("name") == user && u.GetAttribute("password") == password)
				{
					string guid = Guid.NewGuid().ToString();
					this.sessions[guid] = user;
					return "<login xmlns=\"" + Vellelia + "\"><session>" + guid + "</session></login>";
				}
			}
			throw new UnauthorizedAccessException("Invalid user name or password");
		}

		static XmlElement kpi(XmlDocument data, string path)
		{
			foreach (XmlElement k in data.SelectNodes("/metrics/kpi"))
				if (k.GetAttribute("path") == path)
					return k;
			throw new ArgumentException("Unknown KPI '" + path + "'");
		}

		static string settings(XmlElement kpi)
		{
			StringBuilder xml = new StringBuilder();
			xml.AppendFormat("<kpi xmlns=\"{0}\" fullName=\"{1}\" displayName=\"{2}\">", Vellelia,
				escape(kpi.GetAttribute("path")), escape(kpi.GetAttribute("title")));
			xml.AppendFormat("<hasTarget>{0}</hasTarget><hasBudget>{1}</hasBudget><displaySettings>",
				kpi.SelectSingleNode("reading[@target]") != null, kpi.SelectSingleNode("reading[@budget]") != null);
			foreach (string period in new string[] { "Hour", "Day" })
			{
				xml.Append("<" + period + ">");
				foreach (string name in new string[] { "format", "title", "units", "minimum", "maximum", "step", "minorStep" })
					if (kpi.HasAttribute(name))
						xml.AppendFormat("<{0}>{1}</{0}>", name, escape(kpi.GetAttribute(name)));
				xml.AppendFormat("<periodDefinition>{0}s</periodDefinition><thresholds>", period.ToLowerInvariant());
				foreach (XmlElement t in kpi.SelectNodes("threshold"))
					xml.AppendFormat("<{0} color=\"{1}\">{2}</{0}>", XmlConvert.EncodeName(t.GetAttribute("name")),
						t.GetAttribute("color"), t.InnerText);
				xml.Append("</thresholds></" + period + ">");
			}
			return xml.Append("</displaySettings></kpi>").ToString();
		}

		static string components(XmlElement kpi)
		{
			StringBuilder xml = new StringBuilder("<components xmlns=\"" + Vellelia + "\">");
			foreach (string path in kpi.GetAttribute("components").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				xml.Append("<component>" + escape(path.Trim()) + "</component>");
			return xml.Append("</components>").ToString();
		}

		/// <summary>
		/// The readings of the KPI named in the filter, averaged per period of GroupBy (Hour, Day;
		/// otherwise each reading is a period), the last N periods of a SamplePeriod "Last N ...".
		/// </summary>
		static string samples(XmlDocument data, string filterXml)
		{
			XmlDocument filter = new XmlDocument();
			filter.LoadXml(filterXml);
			XmlNamespaceManager ns = new XmlNamespaceManager(filter.NameTable);
			ns.AddNamespace("v", Vellelia);
			string path = filter.SelectSingleNode("/v:filter/v:LocationPath", ns).InnerText;
			string groupBy = filter.SelectSingleNode("/v:filter/v:GroupBy", ns).InnerText;
			string samplePeriod = filter.SelectSingleNode("/v:filter/v:SamplePeriod", ns).InnerText;

			Match last = Regex.Match(samplePeriod, @"^Last (\d+) ");
			int count = last.Success ? int.Parse(last.Groups[1].Value, CultureInfo.InvariantCulture) : 1;

			// period start -> sums of value, target, budget and their counts
			SortedDictionary<DateTime, double[]> periods = new SortedDictionary<DateTime, double[]>();
			foreach (XmlElement r in kpi(data, path).SelectNodes("reading"))
			{
				DateTime time = XmlConvert.ToDateTime(r.GetAttribute("time"), XmlDateTimeSerializationMode.Unspecified);
				DateTime start = groupBy == "Hour" ? new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0) :
					groupBy == "Day" ? time.Date : time;
				double[] sums;
				if (!periods.TryGetValue(start, out sums))
					periods[start] = sums = new double[6];
				string[] names = { "value", "target", "budget" };
				for (int i = 0; i < 3; i++)
				{
					if (r.HasAttribute(names[i]))
					{
						sums[i] += double.Parse(r.GetAttribute(names[i]), CultureInfo.InvariantCulture);
						sums[i + 3]++;
					}
				}
			}

			List<DateTime> starts = new List<DateTime>(periods.Keys);
			StringBuilder xml = new StringBuilder("<data xmlns=\"" + Vellelia + "\">");
			for (int p = Math.Max(0, starts.Count - count); p < starts.Count; p++)
			{
				double[] sums = periods[starts[p]];
				xml.AppendFormat("<sample axis=\"{0}\" timestamp=\"{1}\">",
					starts[p].ToString(groupBy == "Day" ? "yyyy-MM-dd" : "HH:mm", CultureInfo.InvariantCulture),
					XmlConvert.ToString(starts[p], XmlDateTimeSerializationMode.Unspecified));
				string[] names = { "value", "target", "budget" };
				for (int i = 0; i < 3; i++)
					if (sums[i + 3] > 0)
						xml.AppendFormat(CultureInfo.InvariantCulture, "<{0}>{1:R}</{0}>", names[i], sums[i] / sums[i + 3]);
				xml.Append("</sample>");
			}
			return xml.Append("</data>").ToString();
		}

		static string escape(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}
	}
}
