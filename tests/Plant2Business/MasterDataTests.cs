/*
 * Tests the B2MML master data workflow, each test in a fresh application domain through Isolated.
 * ConflictCheck writes a host equipment file and an identity stylesheet, serves a differing
 * equipment set for the site through Services, and runs B2MMLFile2VelleliaWorkflow twice: the
 * first run counts four conflicts and sends one mail, and the second finds none new and sends
 * none. MissingHostFile points the workflow at an absent file and expects a FileNotFoundException
 * plus a trace line from the host-file fault handler. Run adds the SMTP port to the parameters and
 * returns both the workflow's error and its definition object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Workflow.Runtime;
using Torleren.Vellelia.MasterData.Activities;
using Torleren.Vellelia.MasterData.Common;
using Torleren.Vellelia.MasterData.Workflows;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>
    /// Runs a test in an application domain of its own: on Mono, the SOAP clients load System.Web, which
    /// switches the whole domain to web configuration (no appSettings), and the other tests need theirs.
    /// </summary>
    public class Isolated : MarshalByRefObject
    {
        /// <summary>
        /// Called through a proxy inside the new domain. It looks the type up by assembly-qualified
        /// name, calls the named static parameterless method, and rethrows a failure as a plain
        /// Exception carrying the inner exception's full text.
        /// </summary>
        public void Invoke(string type, string method)
        {
            try { Type.GetType(type, true).GetMethod(method).Invoke(null, null); }
            catch (System.Reflection.TargetInvocationException e) { throw new Exception(e.InnerException.ToString()); }
        }

        public static void Run(Type type, string method)
        {
            // The new domain copies the current setup, so it uses the same base directory and
            // configuration file. It is unloaded even when the test throws.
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

        static string Site(string b2mml) { return "<site name='Plant'>" + b2mml + "</site>"; }

        /// <summary>
        /// The definition object is captured inside the factory lambda, so the counts set during
        /// the run can be read after Host.Run returns.
        /// </summary>
        static Exception Run(Dictionary<string, object> parameters, int smtpPort, out B2MMLFile2VelleliaWorkflow workflow)
        {
            B2MMLFile2VelleliaWorkflow created = null;
            Exception error = Host.Run(new WorkflowRuntime(), runtime =>
            {
                // Port is written on each call, which overwrites the earlier value when a
                // dictionary is reused, as ConflictCheck does.
                parameters["Port"] = smtpPort.ToString();
                WorkflowInstance instance = runtime.CreateWorkflow(typeof(B2MMLFile2VelleliaWorkflow), parameters);
                created = (B2MMLFile2VelleliaWorkflow)instance.GetWorkflowDefinition();
                return instance;
            });
            workflow = created;
            return error;
        }

        public static void ConflictCheck()
        {
            string folder = NewFolder();
            string hostFile = Path.Combine(folder, "host.xml");
            // Against the site, the host adds class Mixer, lacks class Valve, renames P1's
            // description and moves P2 from Pump to Mixer. These line up with one add, delete,
            // rename and update conflict each, four in all.
            File.WriteAllText(hostFile, Equipment(Class("Pump", "Pump"), Class("Mixer", "Mixer"), Item("P1", "Pump 1 renamed", "Pump"), Item("P2", "Pump 2", "Mixer")));
            string identity = Path.Combine(folder, "identity.xslt");
            // The stylesheet copies every attribute and node, so both equipment lists reach the
            // comparison unchanged.
            File.WriteAllText(identity, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template></xsl:stylesheet>");
            using (var services = new Services(Site(Equipment(Class("Pump", "Pump"), Class("Valve", "Valve"), Item("P1", "Pump 1", "Pump"), Item("P2", "Pump 2", "Pump")))))
            {
                var parameters = new Dictionary<string, object>
                {
                    { "Model", new Model { SiteName = "Plant", ServerName = "localhost" } },
                    { "HostFilePath", hostFile }, { "HostB2MMLStyleSheetUri", identity }, { "VelleliaB2MMLStyleSheetUri", identity },
                    { "ServerName", "localhost" }, { "ServerAddress", "localhost" }, { "FromAddress", "workflow@plant.example" },
                    { "EmailAddressCollection", new Collection<string> { "admin@plant.example" } },
                    { "ScenarioName", "Nightly" }, { "ScenarioID", "1" }, { "ScenarioDescription", "Host against Vellelia" }, { "ExternalID", "ERP" }
                };
                B2MMLFile2VelleliaWorkflow workflow;
                Assert.Null(Run(parameters, services.SmtpPort, out workflow));

                Assert.Equal(1, workflow.ClassRelatedAddConflictCount);
                Assert.Equal(1, workflow.ClassRelatedDeleteConflictCount);
                Assert.Equal(1, workflow.InstanceRelatedRenameConflictCount);
                Assert.Equal(1, workflow.InstanceRelatedUpdateConflictCount);
                Assert.Equal(4, workflow.NewConflictsCount);
                string mail = Assert.Single(services.Values("mail"));
                Assert.Contains("admin@plant.example", mail);
                Assert.Contains("Vellelia Master data synchronization actions required.", mail);

                // A second run over the same inputs reports no new conflicts, and the mail count
                // stays at one.
                Assert.Null(Run(parameters, services.SmtpPort, out workflow));
                Assert.Equal(0, workflow.NewConflictsCount);
                Assert.Single(services.Values("mail"));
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
            // Trace output is captured in a string. The listener is removed in finally even if the
            // run throws.
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                using (var services = new Services(Site(Equipment(Class("Pump", "Pump")))))
                {
                    B2MMLFile2VelleliaWorkflow workflow;
                    // The missing file comes back as the workflow's error, not as an exception
                    // thrown by Run.
                    Assert.IsType<FileNotFoundException>(Run(parameters, services.SmtpPort, out workflow));
                }
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            listener.Flush();
            // Flushing first puts the fault handler's trace line into the string before it is
            // searched.
            Assert.Contains("fileFaultHandlerHostFile: The reading of file " + Path.Combine(folder, "missing.xml") + " failed: System.IO.FileNotFoundException", log.ToString());
        }
    }
}
