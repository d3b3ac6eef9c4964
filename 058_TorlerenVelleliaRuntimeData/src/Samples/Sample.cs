using System;

namespace Torleren.Vellelia.Runtime.Data.Samples
{
	/// <summary>
	/// A value of a historical property at a point in time, as it crosses the connection.
	/// </summary>
	[Serializable]
	public sealed class Sample : ISample
	{
		readonly DateTime time;
		readonly object value;

		public Sample(DateTime time, object value)
		{
			this.time = time;
			this.value = value;
		}

		public DateTime Time
		{
			get { return time; }
		}

		public object Value
		{
			get { return value; }
		}
	}
}
