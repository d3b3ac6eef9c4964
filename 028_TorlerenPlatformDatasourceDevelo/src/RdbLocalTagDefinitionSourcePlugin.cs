using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
	/// <summary>
	/// Plugin component of the RdbLocalTagDefinitionSource implementation.
	/// This component is required to be loaded by the Service Manager.
	/// </summary>
	[ProvidesService((typeof(ITagExistsCheckerAndResolver)))]
    [Plugin]
	public class RdbLocalTagDefinitionSourcePlugin : DefaultPlugin
	{
		/// <summary>
		/// Creates a new <see cref="RdbLocalTagDefinitionSourcePlugin"/> object.
		/// </summary>
		public RdbLocalTagDefinitionSourcePlugin()
		{
		}

		/// <summary>
		/// Base implementation of the OnStart method.
		/// </summary>
		/// <returns>The result of the base implementation.</returns>
		public override bool OnStart()
		{
			// Adds nothing of its own; the attributes are what let the Service Manager load this
			// plugin and find the service.
			bool result = base.OnStart();
			return result;
		}

		/// <summary>
		/// Default implementation of the Shutdown method.
		/// </summary>
		public override void OnShutdown()
		{
			base.OnShutdown();
		}
	}
}
