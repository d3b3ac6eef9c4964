using System;
using System.IO;
using NetSession;
using Torleren.PelnoVik.RuntimeConfiguration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Datasources
{
    /// <summary>
    /// Runs a job in a domain of its own (the NetSession tests' runner) with a folder of its own.
    /// Values for the job go through the domain's data, since a job is a static method.
    /// </summary>
    internal static class Host
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "datasources-" + Guid.NewGuid().ToString("N"));

        internal static string WriteFile(string name, string text)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        internal static void Run(CrossAppDomainDelegate job, params string[] entries)
        {
            try
            {
                Domain.Run(job, entries, domain => domain.SetData("folder", Folder));
            }
            finally
            {
                if (Directory.Exists(Folder))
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
    }
}
