namespace Torleren.Common.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Assembly loader utility
    /// </summary>
    public static class AssemblyLoader
    {
        /// <summary>
        /// Loads the assemblies from the array of paths specified and returns an VelleliaAssembly object
        /// for each of the target assemblies loaded
        /// </summary>
        /// <param name="assemblyPaths">list of assembly paths</param>
        /// <returns>An array of velleliaAssemblies for the paths specified</returns>
        public static VelleliaAssembly[] LoadAssemblies(IEnumerable<string> assemblyPaths)
        {
            List<VelleliaAssembly> list = new List<VelleliaAssembly>();
            Assembly assembly;
            VelleliaAssembly velleliaAssembly;

            foreach (string path in assemblyPaths)
            {
                try
                {
                    // Each path is treated as an assembly name for Assembly.Load, not as a file
                    // path.
                    assembly = Assembly.Load(path);
                }
                catch (FileNotFoundException ex)
                {
                    throw createAssemblyLoadException("The assembly '" + path + "' or one of its dependencies could not be found.", ex.FileName, ex.FusionLog, ex);
                }
                catch (FileLoadException ex)
                {
                    throw createAssemblyLoadException("The assembly '" + path + "' is not a valid file.", ex.FileName, ex.FusionLog, ex);
                }

                // An empty public key token means the assembly is not strong named, and the whole
                // load is rejected. Assemblies loaded earlier in the loop are still loaded.
                if (assembly.GetName().GetPublicKeyToken().Length == 0)
                {
                    throw createAssemblyLoadException("The assembly '" + path + "' is not a strong named assembly.");
                }

                velleliaAssembly = new VelleliaAssembly(assembly);
                list.Add(velleliaAssembly);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Loads all assemblies in the app domain into the Vellelia Assembly object
        /// </summary>
        /// <returns>An array of VelleliaAssemblies for all the assemblies loaded in the app domain</returns>
        public static VelleliaAssembly[] LoadAppDomainAssemblies()
        {
            // This takes no strong-name check, unlike LoadAssemblies; every loaded assembly is
            // wrapped, dynamic ones included.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            List<VelleliaAssembly> velleliaAssemblies = new List<VelleliaAssembly>();

            foreach (Assembly assemby in assemblies)
            {
                velleliaAssemblies.Add(new VelleliaAssembly(assemby));
            }

            return velleliaAssemblies.ToArray();
        }

        /// <summary>
        /// Returns the approporiate exception for assembly load errors
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>ApplicationException</returns>
        private static ApplicationException createAssemblyLoadException(string errorMessage)
        {
            string exceptionMessage = "Cannot initialize the server.  " + errorMessage + Environment.NewLine;
            return new ApplicationException(exceptionMessage);
        }

        /// <summary>
        /// Returns the approporiate exception for assembly load errors
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fusionLog">The fusion log.</param>
        /// <param name="ex">The ex.</param>
        /// <returns>ApplicationException</returns>
        private static ApplicationException createAssemblyLoadException(string errorMessage, string fileName, string fusionLog, Exception ex)
        {
            string exceptionMessage = "Cannot load the Assembly.  " + errorMessage + Environment.NewLine;
            exceptionMessage += Environment.NewLine;
            exceptionMessage += "---------- Additional Information ----------" + Environment.NewLine;
            exceptionMessage += "  File name: '" + fileName + "'." + Environment.NewLine;
            exceptionMessage += "  Fusion Log:" + Environment.NewLine;
            // The fusion log can be null when binding logging is off; concatenation then adds
            // nothing.
            exceptionMessage += fusionLog;
            exceptionMessage += "--------------------------------------------" + Environment.NewLine;
            exceptionMessage += Environment.NewLine;
            return new ApplicationException(exceptionMessage, ex);
        }
    }
}
