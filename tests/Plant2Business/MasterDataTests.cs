using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Workflow.Runtime;
using System.Xml;
using Torleren.Vellelia.MasterData.Activities;
using Torleren.Vellelia.MasterData.Common;
using Torleren.Vellelia.MasterData.Workflows;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>
    /// Stand-in for the Vellelia server's SOAP services: the Vellelia web service answers a site's B2MML
    /// configuration from the sites it holds; the master data web service records conflicts and counts
    /// those it had not recorded before.
    /// </summary>
    public sealed class VelleliaSoapServer : IDisposable
    {
        const string Ns = "http://www.torleren.com/Vellelia/WebServices/";
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> recorded = new HashSet<string>();
        public readonly Dictionary<string, string> Sites = new Dictionary<string, string>();

        public VelleliaSoapServer()
        {
            listener.Prefixes.Add("http://+:18733/Vellelia/");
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
                string body = context.Request.Url.AbsolutePath.EndsWith("VelleliaWebService.asmx")
                    ? "<GetB2MMLConfigurationResponse xmlns=\"" + Ns + "\"><GetB2MMLConfigurationResult>" + Sites[request.GetElementsByTagName("siteName")[0].InnerText] + "</GetB2MMLConfigurationResult></GetB2MMLConfigurationResponse>"
                    : "<RecordConflictsResponse xmlns=\"" + Ns + "\"><RecordConflictsResult>" + Record(request) + "</RecordConflictsResult></RecordConflictsResponse>";
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string Record(XmlDocument request)
        {
            var counts = new Dictionary<string, int>();
            foreach (XmlElement conflict in request.GetElementsByTagName("Conflict"))
            {
                string key = conflict.GetAttribute("Relation") + "Related" + conflict.GetAttribute("Type");
                if (recorded.Add(key + "/" + conflict.GetAttribute("Element") + "/" + conflict.GetAttribute("ID")))
                    counts[key] = (counts.ContainsKey(key) ? counts[key] : 0) + 1;
            }
            return string.Concat(counts.Select(c => "<" + c.Key + ">" + c.Value + "</" + c.Key + ">"));
        }

        public void Dispose() { listener.Close(); }
    }

    /// <summary>Stand-in for the administrators' SMTP server: keeps the data of each mail it accepts.</summary>
    public sealed class SmtpServer : IDisposable
    {
        readonly TcpListener listener = TcpListener.Create(0);
        public readonly List<string> Mails = new List<string>();
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpServer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                using (client)
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 localhost");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "DATA")
                        {
                            writer.WriteLine("354 end with .");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line);
                            lock (Mails) Mails.Add(data.ToString());
                            writer.WriteLine("250 queued");
                        }
                        else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else writer.WriteLine("250 ok");
                    }
                }
            }
        }

        public void Dispose() { listener.Stop(); }
    }

    /// <summary>
    /// Runs a test in an application domain of its own: on Mono, the SOAP clients load System.Web, which
    /// switches the whole domain to web configuration (no appSettings), and the other tests need theirs.
    /// </summary>
    public class Isolated : MarshalByRefObject
    {
        public void Invoke(string type, string method)
        {
            try { Type.GetType(type, true).GetMethod(method).Invoke(null, null); }
            catch (System.Reflection.TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
        }

        public static void Run(Type type, string method)
        {
            AppDomain domain = AppDomain.CreateDomain(method, null, AppDomain.CurrentDomain.SetupInformation);
            try { ((Isolated)domain.CreateInstanceAndUnwrap(typeof(Isolated).Assembly.FullName, typeof(Isolated).FullName)).Invoke(type.AssemblyQualifiedName, method); }
            finally { AppDomain.Unload(domain); }
        }
    }

    public class MasterDataTests
    {
        [Fact]
        public void ConflictCheckRecordsTheDifferencesAndMailsOnlyNewOnes() { Isolated.Run(typeof(MasterDataTests), nameof(ConflictCheck)); }

        [Fact]
        public void MissingHostFileIsLoggedAndEndsTheWorkflow() { Isolated.Run(typeof(MasterDataTests), nameof(MissingHostFile)); }

        static string NewFolder() { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "b2mml-" + Guid.NewGuid().ToString("N"))).FullName; }

        static string Equipment(params string[] items) { return "<EquipmentInformation xmlns=\"http://www.mesa.org/xml/B2MML-V0401\">" + string.Concat(items) + "</EquipmentInformation>"; }
        static string Class(string id, string description) { return "<EquipmentClass><ID>" + id + "</ID><Description>" + description + "</Description></EquipmentClass>"; }
        static string Item(string id, string description, string classId) { return "<Equipment><ID>" + id + "</ID><Description>" + description + "</Description><EquipmentClassID>" + classId + "</EquipmentClassID></Equipment>"; }

        static Exception Run(WorkflowRuntime runtime, Dictionary<string, object> parameters, int smtpPort, out B2MMLFile2VelleliaWorkflow workflow)
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            runtime.WorkflowCompleted += (s, e) => done.Set();
            runtime.WorkflowTerminated += (s, e) => { error = e.Exception; done.Set(); };
            WorkflowInstance instance = runtime.CreateWorkflow(typeof(B2MMLFile2VelleliaWorkflow), parameters);
            workflow = (B2MMLFile2VelleliaWorkflow)instance.GetWorkflowDefinition();
            ((SendEmailActivity)workflow.GetActivityByName("NotifyAdminActivity")).Port = smtpPort.ToString();
            instance.Start();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "workflow did not end");
            return error;
        }

        public static void ConflictCheck()
        {
            string folder = NewFolder();
            string hostFile = Path.Combine(folder, "host.xml");
            File.WriteAllText(hostFile, Equipment(Class("Pump", "Pump"), Class("Mixer", "Mixer"), Item("P1", "Pump 1 renamed", "Pump"), Item("P2", "Pump 2", "Mixer")));
            string identity = Path.Combine(folder, "identity.xslt");
            File.WriteAllText(identity, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template></xsl:stylesheet>");
            using (var soap = new VelleliaSoapServer())
            using (var smtp = new SmtpServer())
            {
                soap.Sites["Plant"] = Equipment(Class("Pump", "Pump"), Class("Valve", "Valve"), Item("P1", "Pump 1", "Pump"), Item("P2", "Pump 2", "Pump"));
                var parameters = new Dictionary<string, object>
                {
                    { "Model", new Model { SiteName = "Plant", ServerName = "localhost" } },
                    { "HostFilePath", hostFile }, { "HostB2MMLStyleSheetUri", identity }, { "VelleliaB2MMLStyleSheetUri", identity },
                    { "ServerName", "localhost" }, { "ServerAddress", "localhost" }, { "FromAddress", "workflow@plant.example" },
                    { "EmailAddressCollection", new Collection<string> { "admin@plant.example" } },
                    { "ScenarioName", "Nightly" }, { "ScenarioID", "1" }, { "ScenarioDescription", "Host against Vellelia" }, { "ExternalID", "ERP" }
                };
                var runtime = new WorkflowRuntime();
                B2MMLFile2VelleliaWorkflow workflow;
                Assert.Null(Run(runtime, parameters, smtp.Port, out workflow));

                Assert.Equal(1, workflow.ClassRelatedAddConflictCount);
                Assert.Equal(1, workflow.ClassRelatedDeleteConflictCount);
                Assert.Equal(1, workflow.InstanceRelatedRenameConflictCount);
                Assert.Equal(1, workflow.InstanceRelatedUpdateConflictCount);
                Assert.Equal(4, workflow.NewConflictsCount);
                string mail = Assert.Single(smtp.Mails);
                Assert.Contains("admin@plant.example", mail);
                Assert.Contains("Vellelia Master data synchronization actions required.", mail);

                Assert.Null(Run(new WorkflowRuntime(), parameters, smtp.Port, out workflow));
                Assert.Equal(0, workflow.NewConflictsCount);
                Assert.Single(smtp.Mails);
            }
        }

        public static void MissingHostFile()
        {
            string folder = NewFolder();
            var parameters = new Dictionary<string, object>
            {
                { "Model", new Model { SiteName = "Plant", ServerName = "localhost" } },
                { "HostFilePath", Path.Combine(folder, "missing.xml") }, { "HostB2MMLStyleSheetUri", "" }, { "VelleliaB2MMLStyleSheetUri", "" }
            };
            var log = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                using (var soap = new VelleliaSoapServer())
                {
                    soap.Sites["Plant"] = Equipment(Class("Pump", "Pump"));
                    B2MMLFile2VelleliaWorkflow workflow;
                    Assert.IsType<FileNotFoundException>(Run(new WorkflowRuntime(), parameters, 25, out workflow));
                }
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            listener.Flush();
            Assert.Contains("fileFaultHandlerHostFile: The reading of file " + Path.Combine(folder, "missing.xml") + " failed: System.IO.FileNotFoundException", log.ToString());
        }
    }
}
