using System;
using System.IO;
using System.Reflection;

namespace NetSession
{
    /// <summary>
    /// Runs a job in an application domain of its own, whose configuration file names the plug-in
    /// services given, as the runtime's configuration does. The OldPSI and Datasources tests
    /// compile this file too.
    /// </summary>
    internal static class Domain
    {
        /// <summary>
        /// An entry of the static configuration: a service of the assembly named by its file.
        /// </summary>
        internal static string Entry(string name, Type serviceInterface, string assemblyFile, string properties = "")
        {
            string assembly = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile)).FullName;
            return string.Format("<add name=\"{0}\" interface=\"{1}\" assemblyName=\"{2}\" loadingStyle=\"OnDemand\" {3}/>",
                name, serviceInterface.FullName, assembly, properties);
        }

        /// <summary>
        /// Runs the job in a domain over the entries; prepare hands the domain the job's values.
        /// </summary>
        internal static void Run(CrossAppDomainDelegate job, string[] entries, Action<AppDomain> prepare = null)
        {
            string config = Path.Combine(Path.GetTempPath(), "domain-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\"?>\n<configuration>\n  <configSections>\n"
                + "    <section name=\"pluginStaticConfiguration\" type=\"Torleren.Platform.PluginFramework.PluginStaticConfiguration, Torleren.Platform.PluginFramework\"/>\n"
                + "  </configSections>\n  <pluginStaticConfiguration>\n    " + string.Join("\n    ", entries)
                + "\n  </pluginStaticConfiguration>\n</configuration>\n");

            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("host", null, setup);
            try
            {
                if (prepare != null)
                    prepare(domain);
                domain.SetData("job", job);
                domain.DoCallBack(RunJob);
                string error = (string)domain.GetData("error");
                if (error != null)
                    throw new Xunit.Sdk.XunitException(error);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>
        /// Runs the job in the domain and keeps its failure as text, since not every exception
        /// can cross domains.
        /// </summary>
        private static void RunJob()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("job"))();
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("error", e.ToString());
            }
        }
    }
}
