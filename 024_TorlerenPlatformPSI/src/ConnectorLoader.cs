/*
 * Takes the first connector and all datasources from the plugin host, registers each datasource
 * with that connector on Load, and unregisters them by name on Shutdown, which reuses the lists
 * Load stored.
 */
namespace Torleren.Platform.PSI;

using System.Collections.Generic;
using Torleren.Platform.PluginFramework;

public class ConnectorLoader
{
  private IConnector _connector;
  private IList<IDatasource> _datasources;

  public ConnectorLoader()
  {
  }

  private void ResolveConnector()
  {
    // Cleared first so a repeated Load that finds no connector leaves Connector null.
    _connector = null;

    var connectors = PluginHost.Instance.GetServices<IConnector>();
    if (connectors != null && connectors.Count > 0)
    {
      // Only the first connector found is used.
      _connector = connectors[0];
    }
  }

  private void ResolveDatasources()
  {
    _datasources = PluginHost.Instance.GetServices<IDatasource>();
  }

  private void RegisterDatasources()
  {
    // Without a connector or datasource list, nothing is registered.
    if (_connector != null && _datasources != null)
    {
      foreach (var ds in _datasources)
      {
        _connector.RegisterDatasource(ds.Name, ds.Priority, ds);
      }
    }
  }

  private void UnregisterDatasources()
  {
    if (_connector != null && _datasources != null)
    {
      foreach (var ds in _datasources)
      {
        _connector.UnregisterDatasource(ds.Name);
      }
    }
  }

  public void Load()
  {
    ResolveConnector();
    ResolveDatasources();
    RegisterDatasources();
  }

  public void Shutdown()
  {
    UnregisterDatasources();
  }

  public IConnector Connector => _connector; 
}
