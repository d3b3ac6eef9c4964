using System;
using System.IO;
using System.Reflection;
using Torleren.PelnoVik.RuntimeConfiguration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Datasources
{
    /// <summary>
    /// Runs a job in an application domain of its own, whose configuration file names the
    /// plug-in services as the runtime's configuration does. Values for the job go through the
    /// domain's data, since a job is a static method.
    /// </summary>
    internal static class Host
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "datasources-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// An entry of the static configuration: a service of the assembly named by its file.
        /// </summary>
        internal static string Entry(string name, Type serviceInterface, string assemblyFile, string properties)
        {
            string assembly = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile)).FullName;
            return string.Format("<add name=\"{0}\" interface=\"{1}\" assemblyName=\"{2}\" loadingStyle=\"OnDemand\" {3}/>",
                name, serviceInterface.FullName, assembly, properties);
        }

        internal static string WriteFile(string name, string text)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        internal static void Run(CrossAppDomainDelegate job, params string[] entries)
        {
            string config = WriteFile(Guid.NewGuid().ToString("N") + ".config", "<?xml version=\"1.0\"?>\n<configuration>\n  <configSections>\n"
                + "    <section name=\"pluginStaticConfiguration\" type=\"Torleren.Platform.PluginFramework.PluginStaticConfiguration, Torleren.Platform.PluginFramework\"/>\n"
                + "  </configSections>\n  <pluginStaticConfiguration>\n    " + string.Join("\n    ", entries)
                + "\n  </pluginStaticConfiguration>\n</configuration>\n");

            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("host", null, setup);
            try
            {
                domain.SetData("folder", Folder);
                domain.SetData("job", job);
                domain.DoCallBack(RunJob);
                string error = (string)domain.GetData("error");
                if (error != null)
                    throw new Xunit.Sdk.XunitException(error);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(Folder, true);
                // The runtime configuration lives in the native stand-in, once for the process.
                RuntimeConfigurationWrapper.Terminate();
            }
        }

        /// <summary>
        /// A file in the folder of the test, from inside the job's domain.
        /// </summary>
        internal static string PathOf(string name)
        {
            return Path.Combine((string)AppDomain.CurrentDomain.GetData("folder"), name);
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
