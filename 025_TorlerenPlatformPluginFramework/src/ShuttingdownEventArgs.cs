/*
 * Event data that holds its own copy of a plugin list.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.PluginFramework
{
  [Serializable]
  public sealed class ShuttingdownEventArgs : EventArgs
  {
    private List<Plugin> plugins;

    public ShuttingdownEventArgs(IList<Plugin> plugins)
    {
      // The copy ignores later changes to the caller's list, and a null argument throws here.
      this.plugins = new List<Plugin>(plugins);
    }

    public IList<Plugin> Plugins
    {
      get { return this.plugins; }
    }
  }
}
