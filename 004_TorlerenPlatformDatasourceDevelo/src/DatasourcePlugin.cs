/*
 * Marks this plugin as a provider of the IDatasource service; starting and shutting down are left
 * to DefaultPlugin, and OnStart returns the base result unchanged.
 */
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    [ProvidesService(typeof(IDatasource))]
    [Plugin]
    public class DatasourcePlugin : DefaultPlugin
    {
        public DatasourcePlugin() : base()
        {
        }

        public override bool OnStart()
        {
            // Load this plugin's services 
            bool result = base.OnStart();

            return result;
        }

        public override void OnShutdown()
        {
            base.OnShutdown();
        }
    }
}
