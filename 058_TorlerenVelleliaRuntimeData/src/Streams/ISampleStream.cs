using Torleren.Vellelia.Runtime.Data.Samples;

namespace Torleren.Vellelia.Runtime.Data.Streams
{
	/// <summary>
	/// Reads the samples of a historical property one at a time, in time order.
	/// </summary>
	public interface ISampleStream
	{
		/// <summary>
		/// Reads the next sample, or returns null after the last one.
		/// </summary>
		ISample Read();
	}
}
