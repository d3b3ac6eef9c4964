/*
 * Registers a plugin that declares it provides the IConnector service.
 */
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.PSI
{
	[Plugin]
	[ProvidesServiceAttribute(typeof(IConnector))]
	public class ConnectorPlugin : DefaultPlugin
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ConnectorPlugin()
		{
		}
	}
}
