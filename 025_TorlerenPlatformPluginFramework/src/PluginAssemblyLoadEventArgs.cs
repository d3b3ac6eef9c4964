/*
 * Event data that pairs a loaded assembly, held by the base AssemblyLoadEventArgs, with one
 * boolean flag.
 */
using System;
using System.Reflection;

namespace Torleren.Platform.PluginFramework
{
  [Serializable]
  public sealed class PluginAssemblyLoadEventArgs : AssemblyLoadEventArgs
  {
    /// <summary>
    /// Set only in the constructor and read-only afterwards.
    /// </summary>
    private bool onDemand;

    public PluginAssemblyLoadEventArgs(Assembly assembly, bool bOnDemand)
      : base(assembly)
    {
      this.onDemand = bOnDemand;
    }

    public bool OnDemand
    {
      get 
      { 
        return this.onDemand; 
      }
    }
  }
}
