/*
 * Test-side helpers that write a plug-in configuration file to the temp folder and run a named job
 * in a separate mono process of the test executable. Entry builds one add element for the sample
 * greeter. Config wraps entries in a static section and an optional dynamic section and returns
 * the file's path. Run passes that path, the job name and the arguments to the child, waits for it
 * to exit, deletes the file and returns its standard output. The throwing overload turns a
 * non-zero exit code into a test failure that carries that output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Plugins
{
    /// <summary>
    /// Writes the program's configuration file and runs a job in a process of its own (Program),
    /// so that each job gets its own plug-in host.
    /// </summary>
    internal static class Host
    {
        internal static readonly string SampleDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins.SamplePlugin.dll");

        internal static string Entry(string name, string loadingStyle, string properties)
        {
            // The assembly name is read from the built DLL, so it matches the file exactly.
            // Properties are inserted as raw text and must be well-formed attributes, such as
            // greeting="Hi" repeat="2".
            return string.Format("<add name=\"{0}\" interface=\"Plugins.SamplePlugin.IGreeter\" assemblyName=\"{1}\" loadingStyle=\"{2}\" {3}/>",
                name, AssemblyName.GetAssemblyName(SampleDll).FullName, loadingStyle, properties);
        }

        internal static string Config(string staticEntries, string dynamicEntries = null)
        {
            string type = "Torleren.Platform.PluginFramework.{0}, Torleren.Platform.PluginFramework";
            // Both section handlers are named by type in the framework assembly. The dynamic
            // section is written only when dynamicEntries is given, so null leaves it out
            // entirely.
            string xml = "<?xml version=\"1.0\"?>\n<configuration>\n  <configSections>\n"
                + string.Format("    <section name=\"pluginStaticConfiguration\" type=\"{0}\"/>\n", string.Format(type, "PluginStaticConfiguration"))
                + string.Format("    <section name=\"pluginDynamicConfiguration\" type=\"{0}\"/>\n", string.Format(type, "PluginDynamicConfiguration"))
                + "  </configSections>\n"
                + "  <pluginStaticConfiguration>\n    " + staticEntries + "\n  </pluginStaticConfiguration>\n"
                + (dynamicEntries == null ? "" : "  <pluginDynamicConfiguration>\n    " + dynamicEntries + "\n  </pluginDynamicConfiguration>\n")
                + "</configuration>\n";
            string path = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>
        /// Runs the job and fails with its output when it fails.
        /// </summary>
        internal static string Run(string config, string job, params string[] args)
        {
            int exitCode;
            string output = Run(config, job, out exitCode, args);
            if (exitCode != 0)
            {
                throw new Xunit.Sdk.XunitException(output);
            }
            return output;
        }

        internal static string Run(string config, string job, out int exitCode, params string[] args)
        {
            // The arguments are joined with single spaces and no quoting, so an argument that
            // contains a space reaches the job as two.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} {3}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins.Tests.exe"), config, job, string.Join(" ", args)));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                process.ErrorDataReceived += (sender, e) => { };
                // Standard error is read asynchronously and discarded. Without this, a child that
                // fills its error pipe could block while this side waits on ReadToEnd of standard
                // output.
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                // The configuration file is deleted after every run, whatever the exit code, so
                // each path from Config serves a single Run.
                File.Delete(config);
                return output;
            }
        }
    }
}
