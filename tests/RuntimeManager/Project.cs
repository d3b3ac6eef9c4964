using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace RuntimeManager.Tests
{
    /// <summary>
    /// A project folder for a test: Torleren.ini, and a runtime program Torleren.exe (a shell script that
    /// publishes its components as the global object Torleren.Process.&lt;pid&gt;, notes its command line in
    /// started.txt and sleeps).
    /// </summary>
    public sealed class Project : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "rtm" + Guid.NewGuid().ToString("N"));

        public Project(string iniSections)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "logs"));
            File.WriteAllText(Ini, "[CtEdit]\nBIN=" + Folder + "\nRUN=" + Folder + "\nLOG=" + Path.Combine(Folder, "logs") + "\nLASTDATABASE=Demo\n" + iniSections);
            string program = Path.Combine(Folder, "Torleren.exe");
            File.WriteAllText(program, "#!/bin/sh\nfor a in \"$@\"; do case \"$a\" in -c*) c=\"${a#-c}\";; esac; done\n" +
                "printf '%s' \"$c\" | tr -d '\"' > /dev/shm/Torleren.Process.$$\necho \"$$ $*\" >> started.txt\nexec sleep 600\n");
            Process.Start("chmod", "+x " + program).WaitForExit();
        }

        public string Ini { get { return Path.Combine(Folder, "Torleren.ini"); } }

        /// <summary>
        /// RuntimeManager.log of the log folder (named "logs\RuntimeManager.log" where MONO_IOMAP is not set).
        /// </summary>
        public string Log { get { return File.ReadAllText(Directory.GetFiles(Folder, "*RuntimeManager.log", SearchOption.AllDirectories).Single()); } }

        public string[] Started { get { string f = Path.Combine(Folder, "started.txt"); return File.Exists(f) ? File.ReadAllLines(f) : new string[0]; } }

        /// <summary>
        /// Pumps window messages until the condition holds or 10 seconds have passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public static void Publish(int processId, string components)
        {
            File.WriteAllText("/dev/shm/Torleren.Process." + processId, components);
        }

        public void Dispose()
        {
            foreach (string line in Started)
            {
                int id = int.Parse(line.Split(' ')[0]);
                File.Delete("/dev/shm/Torleren.Process." + id);
                try { Process.GetProcessById(id).Kill(); } catch (ArgumentException) { } catch (InvalidOperationException) { }
            }
            File.Delete("/dev/shm/Torleren.Process." + Process.GetCurrentProcess().Id);
            RuntimeConfigurationWrapper.Terminate();
            Directory.Delete(Folder, true);
        }
    }
}
