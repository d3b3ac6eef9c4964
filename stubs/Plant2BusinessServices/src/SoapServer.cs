// Stand-in for the SOAP (.asmx) web services of a Vellelia server (another program of the
// product), on one HTTP listener: the Vellelia web service answers the B2MML configuration of a
// site of the data file; the master data web service records the conflicts it is given and counts
// those it had not recorded before. The legacy General service is in GeneralService.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Plant2BusinessServices
{
	public sealed partial class SoapServer : IDisposable
	{
		const string SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";
		const string Vellelia = "http://www.torleren.com/Vellelia/WebServices/";

		readonly ServiceData data;
		readonly HttpListener listener = new HttpListener();

		/// <summary>Serves the services under baseAddress ("http://host:port/").</summary>
		public SoapServer(ServiceData data, string baseAddress)
		{
			this.data = data;
			this.listener.Prefixes.Add(baseAddress + "Vellelia/VelleliaWebService.asmx/");
			this.listener.Prefixes.Add(baseAddress + "Vellelia/MasterDataWebService.asmx/");
			this.listener.Prefixes.Add(baseAddress + "b1/general/");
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
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			bool general = path.EndsWith("/b1/general");
			try
			{
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlElement call = (XmlElement)request.GetElementsByTagName("Body", SoapEnvelope)[0].FirstChild;
				if (general)
					body = this.general(call);
				else if (path.EndsWith("/VelleliaWebService.asmx"))
					body = literal("GetB2MMLConfiguration", this.data.Read(d => site(d, call)));
				else
					body = literal("RecordConflicts", this.data.Change(d => record(d, call)));
			}
			catch (Exception ex)
			{
				status = 500;
				general = false;
				body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + escape(ex.Message) + "</faultstring></soap:Fault>";
			}

			byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapEnvelope +
				"\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body" +
				(general ? " soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" : "") + ">" + body + "</soap:Body></soap:Envelope>");
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static string literal(string operation, string result)
		{
			return "<" + operation + "Response xmlns=\"" + Vellelia + "\"><" + operation + "Result>" + result + "</" + operation + "Result></" + operation + "Response>";
		}

		static string site(XmlElement d, XmlElement call)
		{
			string name = call.GetElementsByTagName("siteName")[0].InnerText;
			XmlElement site = d.SelectNodes("site").Cast<XmlElement>().FirstOrDefault(s => s.GetAttribute("name") == name);
			if (site == null)
				throw new InvalidOperationException("No site " + name);
			return site.InnerXml;
		}

		static string record(XmlElement d, XmlElement call)
		{
			var counts = new Dictionary<string, int>();
			foreach (XmlElement conflict in call.GetElementsByTagName("Conflict"))
			{
				string[] key = { conflict.GetAttribute("Relation"), conflict.GetAttribute("Type"), conflict.GetAttribute("Element"), conflict.GetAttribute("ID") };
				if (d.SelectNodes("conflict").Cast<XmlElement>().Any(c => c.GetAttribute("relation") == key[0] && c.GetAttribute("type") == key[1] &&
					c.GetAttribute("element") == key[2] && c.GetAttribute("id") == key[3]))
					continue;
				ServiceData.Add(d, "conflict", "relation", key[0], "type", key[1], "element", key[2], "id", key[3]);
				string count = key[0] + "Related" + key[1];
				counts[count] = (counts.ContainsKey(count) ? counts[count] : 0) + 1;
			}
			return string.Concat(counts.Select(c => "<" + c.Key + ">" + c.Value + "</" + c.Key + ">"));
		}

		static string escape(string text)
		{
			return System.Security.SecurityElement.Escape(text);
		}
	}
}
