/*
 * The two states a cluster switches between through Enable and Disable.
 */
namespace Torleren.Platform.PSI
{
	public enum ClusterState
	{
		Disabled,
		Enabled
	}
}
