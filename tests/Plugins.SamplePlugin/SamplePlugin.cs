/*
 * Sample plug-in whose every lifecycle call is written to the static Journal, so a host test can
 * check which calls happened and in what order. SamplePlugin logs its start and shutdown around
 * the base behaviour. Greeter implements the offered service: attributes map configuration
 * properties onto its settings, and initialise and finalise switch its state and log the service
 * name. GreeterExplorer builds one on-demand descriptor for each name in a comma-separated host
 * environment value.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PluginFramework;

namespace Plugins.SamplePlugin
{
    /// <summary>
    /// The service that this plug-in provides.
    /// </summary>
    public interface IGreeter : IService
    {
        string Greet(string name);
    }

    [Plugin]
    [ProvidesService(typeof(IGreeter))]
    public class SamplePlugin : DefaultPlugin
    {
        public override bool OnStart()
        {
            // Logged before the base call, so the entry appears even if the base start does not
            // succeed.
            Journal.Add("OnStart");
            return base.OnStart();
        }

        public override void OnShutdown()
        {
            Journal.Add("OnShutdown");
            base.OnShutdown();
        }
    }

    [ServiceImplementer, ImplementsService(typeof(IGreeter))]
    public class Greeter : ServiceProviderDescriptor, IGreeter
    {
        private ServiceState state = ServiceState.UnInitialised;

        [ServiceProperty("greeting", IsRequired = true)]
        public string Greeting { get; set; }

        /// <summary>
        /// The default is given as the text "1", which makes Greet return a single greeting. A
        /// Repeat of 0 or less makes Greet return an empty string.
        /// </summary>
        [ServiceProperty("repeat", IsRequired = false, DefaultValue = "1")]
        public int Repeat { get; set; }

        [ServiceProperty("region", IsRequired = false)]
        public string Region { get; set; }

        /// <summary>
        /// Joins Repeat copies of one formatted greeting with "; ". For example, Greeting "Hello",
        /// name "Ann", Region "North" and Repeat 2 give "Hello Ann from North; Hello Ann from
        /// North". An unset Region formats as empty, giving "Hello Ann from ".
        /// </summary>
        public string Greet(string name)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < Repeat; i++)
            {
                parts.Add(string.Format("{0} {1} from {2}", Greeting, name, Region));
            }
            return string.Join("; ", parts);
        }

        public void InitialiseService()
        {
            state = ServiceState.Running;
            // The service name lets journal readers tell apart the greeter instances that the
            // explorer offers.
            Journal.Add("InitialiseService " + ServiceName);
        }

        public void FinaliseService()
        {
            state = ServiceState.UnInitialised;
            Journal.Add("FinaliseService " + ServiceName);
        }

        public ServiceState ServiceState
        {
            get { return state; }
        }
    }

    /// <summary>
    /// Offers one greeter per name in the host environment's "Greeters" list (comma separated).
    /// </summary>
    public class GreeterExplorer : IServiceDescriptorExplorer
    {
        private IPluginHost host;

        public void SetHost(IPluginHost host)
        {
            this.host = host;
        }

        public IList<ServiceProviderDescriptor> GetServiceDescriptors()
        {
            List<ServiceProviderDescriptor> descriptors = new List<ServiceProviderDescriptor>();
            string names;
            // SetHost must be called first. When the environment has no "Greeters" entry, an empty
            // list is returned.
            if (host.HostEnvironment.TryGetValue("Greeters", out names))
            {
                // Split keeps empty and space-padded parts: "a,,b" yields three descriptors, one
                // with an empty name, and "a, b" yields a name " b".
                foreach (string name in names.Split(','))
                {
                    ServiceProviderDescriptor descriptor = new ServiceProviderDescriptor();
                    descriptor.ServiceName = name;
                    descriptor.Interface = typeof(IGreeter).ToString();
                    // The assembly name and its file path both point at this plug-in's own
                    // assembly, so the host can load Greeter from here.
                    descriptor.AssemblyName = typeof(IGreeter).Assembly.FullName;
                    descriptor.AltAssemblyLocation = typeof(IGreeter).Assembly.Location;
                    descriptor.LoadingStyle = LoadingStyle.OnDemand.ToString();
                    descriptors.Add(descriptor);
                }
            }
            return descriptors;
        }
    }

    /// <summary>
    /// What the plug-in and its services were asked to do, in order.
    /// </summary>
    public static class Journal
    {
        /// <summary>
        /// Every read and write locks the list. Entries returns a copy, so a caller never sees
        /// later additions.
        /// </summary>
        private static readonly List<string> entries = new List<string>();

        public static void Add(string entry)
        {
            lock (entries)
            {
                entries.Add(entry);
            }
        }

        public static string[] Entries
        {
            get { lock (entries) { return entries.ToArray(); } }
        }
    }
}
