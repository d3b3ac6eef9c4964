using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Workflow.Runtime;
using System.Xml;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>
    /// Stand-in for the legacy General web service of a Vellelia server (SOAP RPC, at the client's default
    /// address on this machine): Login opens a session per user, SubmitCalendar keeps the calendar of an
    /// open session, Logout closes it.
    /// </summary>
    public sealed class LegacyGeneralServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        public readonly List<string> Calendars = new List<string>();
        public readonly List<string> LoggedOut = new List<string>();

        public LegacyGeneralServer()
        {
            listener.Prefixes.Add("http://+:8888/b1/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                XmlNodeList args = call.ChildNodes;
                string result = null;
                if (call.LocalName.StartsWith("Login"))
                {
                    string session = Guid.NewGuid().ToString();
                    sessions[session] = args[0].InnerText;
                    result = SecurityEscape("<authentication xmlns=\"http://vellelia.torleren.com\"><session>" + session + "</session></authentication>");
                }
                else if (call.LocalName == "SubmitCalendar" && sessions.ContainsKey(args[0].InnerText)) Calendars.Add(sessions[args[0].InnerText] + ":" + args[1].InnerText);
                else if (call.LocalName == "Logout" && sessions.Remove(args[0].InnerText)) LoggedOut.Add(args[0].InnerText);
                string body = "<tns:" + call.LocalName + "Response xmlns:tns=\"" + call.NamespaceURI + "\">" + (result == null ? "" : "<return xsi:type=\"xsd:string\">" + result + "</return>") + "</tns:" + call.LocalName + "Response>";
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + body + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static string SecurityEscape(string text) { return System.Security.SecurityElement.Escape(text); }

        public void Dispose() { listener.Close(); }
    }

    public class LegacyServiceTests
    {
        [Fact]
        public void SubmitCalendarLogsInSubmitsTheCalendarXmlAndLogsOut() { Isolated.Run(typeof(LegacyServiceTests), nameof(SubmitCalendar)); }

        public static void SubmitCalendar()
        {
            using (var server = new LegacyGeneralServer())
            {
                var root = new Plant2BusinessActivity();
                root.Activities.Add(new SubmitCalendarActivity { Name = "calendar", CalendarKey = "ShiftPattern", TimestampUtc = new DateTime(2024, 1, 2, 14, 5, 59, DateTimeKind.Utc),
                    PeriodType = "Day", Period = 1, Value = "a<b", VelleliaUser = "operator", VelleliaPassword = "secret" });
                var runtime = new WorkflowRuntime();
                runtime.AddService(new SubmitCalendarService());

                Assert.Null(Host.Run(runtime, root));

                string calendar = Assert.Single(server.Calendars);
                Assert.Equal("operator:<calendar xmlns='http://calendar.vendor.example'><ShiftPattern date='2024-01-02T14:05Z' period='1' periodType='Day'>a&lt;b</ShiftPattern></calendar>", calendar);
                Assert.Single(server.LoggedOut);
            }
        }
    }
}
