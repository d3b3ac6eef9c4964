/*
 * Drives the plug-in host, one process per test. Each fact builds a configuration from Host.Entry
 * strings (service name, load mode, attributes), joins them with Host.Config, and passes Host.Run
 * the name of a private job method plus any /env: arguments. The job then works on
 * PluginHost.Instance, reads the sample plug-in's state and compares the Journal entries, which
 * list plug-in and service callbacks in the order they happened. The expected journals therefore
 * show services being created on request rather than at start, after OnStart, and finalised before
 * OnShutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Plugins.SamplePlugin;
using Torleren.Platform.PluginFramework;
using Xunit;

namespace Plugins
{
    /// <summary>
    /// Each test runs its job in a process of its own (Program) with its own configuration. The
    /// jobs touch the sample plug-in's types only through the helpers at the end, so that its
    /// assembly is loaded by the host and not beforehand by the compiler of the job.
    /// </summary>
    public class PluginHostTests
    {
        /// <summary>
        /// The region attribute refers to the Region environment value through the /env: prefix, so
        /// jobs started with /env:Region=east greet "from east".
        /// </summary>
        private static readonly string GreeterEntry = Host.Entry("Greeter", "Startup", "greeting=\"Hello\" region=\"/env:Region\"");

        [Fact]
        public void InitialisesFromEnvArgumentsAndConfig()
        {
            // The job's expectations show that the argument with a second equals sign adds nothing
            // to the environment.
            Host.Run(Host.Config(GreeterEntry), nameof(InitialiseFromEnvArguments), "/env:Region=east", "/env:a=b=c", "/ENV:Site=north");
        }

        private static void InitialiseFromEnvArguments()
        {
            // The dictionary passed to Initialise overrides the Site value from the command line.
            // The listed entry keeps the argument's spelling, Site, but takes the value south, and
            // lookups ignore key case.
            PluginHost.Initialise(new Dictionary<string, string> { { "SITE", "south" } });

            Assert.Equal(new[] { "Region=east", "Site=south" }, PluginHost.Instance.HostEnvironment.Select(e => e.Key + "=" + e.Value));
            Assert.Equal("south", PluginHost.Instance.HostEnvironment["site"]);
            Assert.Equal(PluginState.Started, SamplePlugin().PluginState);
        }

        [Fact]
        public void LoadsAndStartsTheStartupPlugins()
        {
            Host.Run(Host.Config(GreeterEntry), nameof(LoadStartupPlugins));
        }

        private static void LoadStartupPlugins()
        {
            // Checking first that the sample assembly is absent proves that Initialise itself
            // loads the startup plug-in.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "Plugins.SamplePlugin");

            PluginHost.Initialise();

            Plugin plugin = SamplePlugin();
            Assert.Equal(PluginState.Started, plugin.PluginState);
            Assert.Same(PluginHost.Instance, plugin.Host);
            // Only OnStart is journalled because no service has been asked for yet.
            Assert.Equal(new[] { "OnStart" }, Journal());
        }

        [Fact]
        public void CreatesServicesByNameAndByInterfaceWithConfiguredProperties()
        {
            // The name may stand after the other attributes.
            string other = Host.Entry("Other", "Startup", "greeting=\"Hi\" repeat=\"2\" region=\"/env:Root\\west\"").Replace("<add name=\"Other\"", "<add").Replace("/>", " name=\"Other\"/>");
            // Root=plant expands the region /env:Root\west to plant\west. The repeat="2" attribute
            // makes Other return its greeting twice, joined by "; ".
            Host.Run(Host.Config(GreeterEntry + other), nameof(CreateServices), "/env:Region=east", "/env:Root=plant");
        }

        private static void CreateServices()
        {
            IService greeter = PluginHost.Instance.GetServiceByName("Greeter");
            Assert.Equal("Hello Ann from east", Greet(greeter, "Ann"));
            Assert.Equal(ServiceState.Running, greeter.ServiceState);
            Assert.Equal("Hi Bo from plant\\west; Hi Bo from plant\\west", Greet(PluginHost.Instance.GetServiceByName("Other"), "Bo"));

            // Lookup by interface yields one service, the same instance the name lookup returned.
            // No second InitialiseService appears for it in the journal.
            Assert.Same(greeter, GreetersByInterface().Single());
            Assert.Equal(new[] { "OnStart", "InitialiseService Greeter", "InitialiseService Other" }, Journal());
        }

        [Fact]
        public void MissingRequiredServicePropertyThrows()
        {
            // An empty attribute list leaves out the required greeting attribute.
            Host.Run(Host.Config(Host.Entry("Greeter", "Startup", "")), nameof(MissRequiredProperty));
        }

        private static void MissRequiredProperty()
        {
            ServiceInitialisationException e = Assert.Throws<ServiceInitialisationException>(() => PluginHost.Instance.GetServiceByName("Greeter"));
            Assert.Equal("Required field \"greeting\" is missing", e.InnerException.Message);
        }

        [Fact]
        public void ServicesThatFailToInitialiseAreLeftOutWhenErrorsAreSuppressed()
        {
            Host.Run(Host.Config(Host.Entry("Greeter", "Startup", "")), nameof(LeaveOutUninitialisedServices));
        }

        private static void LeaveOutUninitialisedServices()
        {
            // With throwOnError false, the Greeter that fails to initialise is dropped from the
            // result instead of being reported.
            Assert.Empty(GreetersByInterface(false));
        }

        [Fact]
        public void InvalidConfigurationThrows()
        {
            // The unterminated add element makes the configuration unreadable, so Initialise must
            // throw.
            Host.Run(Host.Config("<add name=\"Greeter\""), nameof(ReadInvalidConfiguration));
        }

        private static void ReadInvalidConfiguration()
        {
            Assert.Throws<PluginConfigInvalidException>(() => PluginHost.Initialise());
        }

        [Fact]
        public void LoadsOnlyAssembliesOfTheConfiguredIdentity()
        {
            string entry = Host.Entry("Greeter", "Startup", "greeting=\"Hello\" altAssemblyLocation=\"" + Host.SampleDll + "\"");
            // Only the version in the entry is changed, so the file at altAssemblyLocation no
            // longer matches the configured identity and no plug-in or service appears.
            Host.Run(Host.Config(entry.Replace("Version=0.0.0.0", "Version=1.0.0.0")), nameof(CheckAssemblyIdentity));
        }

        private static void CheckAssemblyIdentity()
        {
            Assert.Empty(PluginHost.Instance.Plugins);
            Assert.Null(PluginHost.Instance.GetServiceByName("Greeter"));

            bool mapped;
            string name = AssemblyName.GetAssemblyName(Host.SampleDll).FullName;
            // A wrong version with a real path gives IncorrectAssemblyNamePluginException, and a
            // wrong public key token with an empty path gives IncompatibleAssemblyPluginException.
            // The exact name loads, and mapped is true on that first load and false when the same
            // name is loaded again.
            Assert.Throws<IncorrectAssemblyNamePluginException>(() => AssemblyLoader.Load(name.Replace("Version=0.0.0.0", "Version=1.0.0.0"), Host.SampleDll, out mapped));
            Assert.Throws<IncompatibleAssemblyPluginException>(() => AssemblyLoader.Load(name.Replace("PublicKeyToken=null", "PublicKeyToken=0123456789abcdef"), "", out mapped));
            Assert.NotNull(AssemblyLoader.Load(name, Host.SampleDll, out mapped));
            Assert.True(mapped);
            AssemblyLoader.Load(name, Host.SampleDll, out mapped);
            Assert.False(mapped);
        }

        [Fact]
        public void LoadsOnDemandPluginsOnTheFirstRequest()
        {
            Host.Run(Host.Config(Host.Entry("Greeter", "OnDemand", "greeting=\"Hello\"")), nameof(LoadOnDemand));
        }

        private static void LoadOnDemand()
        {
            List<PluginAssemblyLoadEventArgs> loads = new List<PluginAssemblyLoadEventArgs>();
            // The handler is attached before the first request so that the on-demand load event is
            // caught.
            PluginHost.Instance.AssemblyLoaded += (sender, e) => loads.Add(e);
            Assert.Empty(PluginHost.Instance.Plugins);

            IService first = PluginHost.Instance.GetServiceByName("Greeter");
            IService second = PluginHost.Instance.GetServiceByName("Greeter");

            // The second request returns the instance created by the first, and the journal shows
            // a single initialisation.
            Assert.Same(first, second);
            Assert.Equal(PluginState.Started, SamplePlugin().PluginState);
            Assert.Equal("Plugins.SamplePlugin", loads.Single(e => e.OnDemand).LoadedAssembly.GetName().Name);
            Assert.Equal(new[] { "OnStart", "InitialiseService Greeter" }, Journal());
        }

        [Fact]
        public void TakesServiceDescriptorsFromDynamicConfiguration()
        {
            string explorer = string.Format("<add name=\"Greeters\" className=\"Plugins.SamplePlugin.GreeterExplorer\" assemblyName=\"{0}\"/>",
                AssemblyName.GetAssemblyName(Host.SampleDll).FullName);
            // No static entries are given; the explorer entry supplies the service descriptors,
            // taken from the comma-separated Greeters environment value.
            Host.Run(Host.Config("", explorer), nameof(TakeDynamicDescriptors), "/env:Greeters=Morning,Evening");
        }

        private static void TakeDynamicDescriptors()
        {
            Assert.Equal(ServiceState.Running, PluginHost.Instance.GetServiceByName("Evening").ServiceState);
            // Names outside the Greeters list give null, and the single InitialiseService entry
            // carries no name after its space.
            Assert.Null(PluginHost.Instance.GetServiceByName("Noon"));
            Assert.Equal(new[] { "OnStart", "InitialiseService " }, Journal());
        }

        [Fact]
        public void ListsImplementersAndTheServicesOfEachPlugin()
        {
            Host.Run(Host.Config(GreeterEntry), nameof(ListImplementers));
        }

        private static void ListImplementers()
        {
            Plugin plugin = SamplePlugin();

            Assert.Equal(new[] { "Plugins.SamplePlugin.IGreeter" }, PluginHost.Instance.GetProvidedServicesForPlugin(plugin).Select(t => t.FullName));
            Assert.Equal(new[] { "Plugins.SamplePlugin.Greeter" }, PluginHost.Instance.GetServicesImplementersForPlugin(plugin).Select(t => t.FullName));
            // GetLoadedImplementers maps each implementing type to the interfaces it provides.
            // Here there is exactly one pair, Greeter to IGreeter.
            KeyValuePair<Type, IList<Type>> implementer = PluginHost.Instance.GetLoadedImplementers().Single();
            Assert.Equal("Plugins.SamplePlugin.Greeter", implementer.Key.FullName);
            Assert.Equal(new[] { "Plugins.SamplePlugin.IGreeter" }, implementer.Value.Select(t => t.FullName));
        }

        [Fact]
        public void ReportsAnUnhandledException()
        {
            int exitCode;
            // This overload hands back the process output and its exit code.
            string output = Host.Run(Host.Config(GreeterEntry), nameof(FailUnhandled), out exitCode);

            Assert.NotEqual(0, exitCode);
            Assert.StartsWith("Critical Error in .NET code: boom", output);
        }

        private static void FailUnhandled()
        {
            PluginHost.Instance.ManagedUnhandledException += (sender, e, message) => Console.WriteLine(message);
            // Throwing on a separate thread leaves the exception unhandled, so it reaches
            // ManagedUnhandledException. The printed message begins with "Critical Error in .NET
            // code: " followed by the exception text, and the process ends with a nonzero code.
            Thread thread = new Thread(() => { throw new InvalidOperationException("boom"); });
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void ShutdownFinalisesTheServicesAndShutsThePluginsDown()
        {
            Host.Run(Host.Config(GreeterEntry), nameof(Shutdown));
        }

        private static void Shutdown()
        {
            List<string> events = new List<string>();
            PluginHost.Instance.FrameworkShuttingdown += (sender, e) => events.Add("ShuttingDown " + e.Plugins.Count);
            PluginHost.Instance.FrameworkOnExit += (sender, e) => events.Add("Exit");
            // Requesting Greeter first gives the shutdown a service to finalise.
            PluginHost.Instance.GetServiceByName("Greeter");

            IList<Assembly> failed;
            PluginHost.Instance.ShutdownPlugins(out failed);

            Assert.Empty(failed);
            // FrameworkShuttingdown reports the one loaded plug-in before FrameworkOnExit fires,
            // and FinaliseService runs before OnShutdown.
            Assert.Equal(new[] { "ShuttingDown 1", "Exit" }, events);
            Assert.Equal(new[] { "OnStart", "InitialiseService Greeter", "FinaliseService Greeter", "OnShutdown" }, Journal());
            Assert.Equal(PluginState.Stopped, SamplePlugin().PluginState);
            Assert.Empty(SamplePlugin().AvailableSerices);
        }

        [Fact]
        public void LooksUpAServiceUnderThePluginsCacheLock()
        {
            Host.Run(Host.Config(GreeterEntry), nameof(LookUpUnderTheCacheLock));
        }

        private static void LookUpUnderTheCacheLock()
        {
            Plugin plugin = SamplePlugin();
            // The private field myLock is read by name through reflection, so renaming it breaks
            // this test.
            object cacheLock = typeof(Plugin).GetField("myLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            Thread lookup = new Thread(() => plugin.GetObjectByName<IService>("Greeter", plugin.Assembly.GetType("Plugins.SamplePlugin.Greeter")));
            // While another thread holds the lock, as ClearServices and OnGetObject do, the lookup waits.
            lock (cacheLock)
            {
                lookup.Start();
                // While the lock is held, the lookup cannot finish within 500 ms. Once the lock is
                // released, it must finish within 5000 ms.
                Assert.False(lookup.Join(500));
            }
            Assert.True(lookup.Join(5000));
        }

        private static Plugin SamplePlugin()
        {
            // Single throws unless exactly one loaded plug-in has that type name.
            return PluginHost.Instance.Plugins.Single(p => p.GetType().Name == "SamplePlugin");
        }

        private static string[] Journal()
        {
            return Plugins.SamplePlugin.Journal.Entries;
        }

        private static string Greet(IService greeter, string name)
        {
            return ((IGreeter)greeter).Greet(name);
        }

        private static IService[] GreetersByInterface(bool throwOnError = true)
        {
            return PluginHost.Instance.GetServices<IGreeter>(throwOnError).ToArray();
        }
    }
}
