using System;
using System.Reflection;
using System.Diagnostics;
using Torleren.Platform.Logging;

// Loading an assembly using reflection only load (i.e. not executing the assembly) has some issues and
// is a known issue while in development mode. The location of the assembly has changed since originally
// consumed by a test application, on moving the assembls to the tst bed, reflection only load reports
// an error saying a major version number change or minor version number change. This is incorrect
// and at the time of writing this class does not correctly seek out the assemblies in the GAC or
// in other locations..
namespace Torleren.Platform.PluginFramework
{
  /// <summary>
  /// Remember this is always within the same AppDomain so they might already be in memory.
  /// </summary>
  public static class AssemblyLoader
  {
    /// <summary>
    /// Check to see whether the assembly is already loaded in the current AppDomain using just its name.
    /// </summary>
    /// <param name="snapshot">
    /// The assemblies that are already inserted into the current app domain.
    /// </param>
    /// <param name="dataAssembly">
    /// The assembly to map into the current app domain.
    /// </param>
    /// <returns>
    /// True is is already mapped.
    /// </returns>
    private static bool AssemblyAlreadyMapped(Assembly[] snapshot, Assembly dataAssembly)
    {
      // Matches on full display name only, so the same identity loaded from a different path
      // counts as already mapped.
      foreach (Assembly mappedAssembly in snapshot)
      {
        if (mappedAssembly.FullName == dataAssembly.FullName)
          return true;
      }// End of for loop.

      return false;
    }

    /// <summary>
    /// Here we seek an asembly using the asseblies name. If an alternate assembly location is supplied then
    /// the assembly name will be checked against this loaded assembly and load will only succeed if the 
    /// supplied assembly has the correct name. This is to stop cases where a compatible but different 
    /// assembly is supplied.
    /// </summary>
    /// <param name="assemblyName">
    /// The full name of the assembly along with its strong name key, version number and culture.
    /// </param>
    /// <param name="altAssemblyLocation">
    /// The fully qualified path name of the assembly
    /// </param>
    /// <param name="bMappedInTheCurrentAppDomain">
    /// Indicates whether this call mapped the assembly into the current AppDomain; false when it was
    /// mapped already, so that callers initialise a plugin only once.
    /// </param>
    /// <returns>
    /// Returns an assembly object, which may be null if the assembly is not loaded into the current AppDomain
    /// otherwise an assembly object is returned.
    /// </returns>
    public static Assembly Load(string assemblyName, string altAssemblyLocation, out bool bMappedInTheCurrentAppDomain)
    {
      bMappedInTheCurrentAppDomain = false;
      Assembly[] snapshot = null;
      Boolean bSharedAssembly = false;

      #region Get a snapshot of the assemblies in the current AppDomain.
      snapshot = AppDomain.CurrentDomain.GetAssemblies();
      #endregion Get a snapshot of the assemblies in the current AppDomain.

      #region Establishing the reference, deferred loading and if required map the assembly os assembly details.
      Assembly result = null;
      Assembly reflectionOnly = null;
      string loadInfo = string.Empty;

      // If we have an alternate location try this first.
      if ((altAssemblyLocation != null) && (altAssemblyLocation != string.Empty))
      {
        loadInfo = altAssemblyLocation;
        // The reflection-only load lets the identity be checked before any code in the file can
        // execute.
        reflectionOnly = Assembly.ReflectionOnlyLoadFrom(altAssemblyLocation);
        // Exact string comparison of full names: any difference in version, culture, token or
        // formatting throws.
        if (reflectionOnly.FullName != assemblyName)
        {
          string assemblyNameMismatchProblemReport = string.Format(@"The fully qualified assembly name {0} doesn’t match the attributes of assembly {1}", assemblyName, altAssemblyLocation);
          throw new IncorrectAssemblyNamePluginException(assemblyNameMismatchProblemReport);
        }
        // IMPORTANT: We don't want to call exec asseblies using refelction only.
        loadInfo = altAssemblyLocation;
        result = Assembly.LoadFrom(altAssemblyLocation);
        bSharedAssembly = AssemblyAlreadyMapped(snapshot, reflectionOnly);
      }
      else
      {
        // We mirror the loads we actually do using our parameters with this reflection only load.
        loadInfo = assemblyName;
        // Resolves through the normal probing rules without executing, so the resolved identity
        // can be compared with the configured one.
        reflectionOnly = Assembly.ReflectionOnlyLoad(assemblyName);

        // Grab the actually loaded assembly details.
        AssemblyName configAssemblyDetails = new AssemblyName(assemblyName);
        AssemblyName actualAssemblyDetails = new AssemblyName(reflectionOnly.FullName);

        // Something has gone pear-shaped in the config file?
        if (configAssemblyDetails == null)
        {
          string assemblyNameMismatchProblemReport = string.Format(@"The fully qualified assembly name {0} is incorrect.", assemblyName);
          throw new IncorrectAssemblyNamePluginException(assemblyNameMismatchProblemReport);
        }


        // Now check that the actually loaded file matches the configured file settings
        Boolean nameCultureKeyMatch = false;

        // Firstly check the elements which we have throw up an error on if they don't match.
        if (configAssemblyDetails.Name.Equals(actualAssemblyDetails.Name) &&
            configAssemblyDetails.CultureInfo.ToString().Equals(actualAssemblyDetails.CultureInfo.ToString()))
        {
          byte[] configuredPublicKey = configAssemblyDetails.GetPublicKeyToken();
          byte[] actualPublicKey = actualAssemblyDetails.GetPublicKeyToken();
          // A missing token on either side leaves the match false, so assemblies without a strong
          // name are rejected on this path.
          if ((configuredPublicKey != null) &&
              (actualPublicKey != null) && configuredPublicKey.Length == actualPublicKey.Length)
          {
            nameCultureKeyMatch = true;
            for (int i = 0; i < configuredPublicKey.Length; i++)
            {
              if (configuredPublicKey[i] != actualPublicKey[i])
              {
                nameCultureKeyMatch = false;
                break;
              }
            }
          }
        }

        if (nameCultureKeyMatch == false)
        {
          string assemblyMismatchProblemReport = string.Format(@"Assembly {0} doesn’t match the name, culture or public key token.", loadInfo);
          throw new IncompatibleAssemblyPluginException(assemblyMismatchProblemReport);
        }

        // Report a version difference between the configured and the actually loaded assembly.
        if (configAssemblyDetails.Version.ToString().Equals(actualAssemblyDetails.Version.ToString()) == false)
        {
          if ( Logger.ShouldLog( 30, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework) )
          {
            string versionDebugMess = string.Format("Info: Version redirection detected. Loading assembly {0}. Configured assembly {1}", actualAssemblyDetails.ToString(), configAssemblyDetails.ToString());
            Logger.Trace( 30, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework, PluginFrameworkLoggingCategories.PluginFramework, "AssemblyLoader::Load", versionDebugMess);
          }
        }

        // Load the assembly and map it into the current AppDomain where it hasn't been done by another plugin.
        result = Assembly.Load(assemblyName);
        bSharedAssembly = AssemblyAlreadyMapped(snapshot, reflectionOnly);
      }
      #endregion Establishing the reference, deferred loading and if required map the assembly os assembly details.

      #region Set the return result flag if it wasn't resolved.
      bMappedInTheCurrentAppDomain = false;

      // If the load added assemblies to the AppDomain since the snapshot, the assembly is treated
      // as now mapped; for example 40 assemblies before and 41 after gives true.
      if (bSharedAssembly == false)
      {
        Assembly[] postSnapshot = AppDomain.CurrentDomain.GetAssemblies();
        bMappedInTheCurrentAppDomain = (snapshot.Length == postSnapshot.Length) ? bSharedAssembly : true;
      }
      #endregion Set the return result flag if it wasn't resolved.

      return result;
    }
  }
}
