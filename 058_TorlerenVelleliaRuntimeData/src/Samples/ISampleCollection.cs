using System.Collections;

namespace Torleren.Vellelia.Runtime.Data.Samples
{
	/// <summary>
	/// A segment of samples of a historical property, in time order.
	/// </summary>
	public interface ISampleCollection : IEnumerable
	{
		int Count { get; }

		ISample this[int index] { get; }
	}
}
