using System;

namespace Torleren.Vellelia.Runtime.Data.Samples
{
	/// <summary>
	/// A value of a historical property at a point in time.
	/// </summary>
	public interface ISample
	{
		DateTime Time { get; }

		object Value { get; }
	}
}
