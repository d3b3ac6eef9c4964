namespace Torleren.Platform.DatasourceDevelopmentKit
{
	using Torleren.Platform.PSI;

	/// <summary>
	/// Represents a memory datasource plugin.
	/// </summary>
	public class MemoryDatasourcePlugin : DatasourcePlugin
    {
    }
}
