using System;
using System.Reflection;

namespace Plugins
{
    /// <summary>
    /// The runtime's part: runs a job of <see cref="PluginHostTests"/> against a plug-in host that
    /// reads the configuration file named first. The job runs in a domain of its own, since Mono
    /// reads no other configuration file for the process's own domain. A failed job prints why
    /// and exits with 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                setup.ConfigurationFile = args[0];
                return AppDomain.CreateDomain("host", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }
            try
            {
                typeof(PluginHostTests).GetMethod(args[1], BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }
    }
}
