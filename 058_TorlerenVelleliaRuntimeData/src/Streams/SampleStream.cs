using System;
using System.Collections.Generic;

namespace Torleren.Vellelia.Runtime.Data.Streams
{
	/// <summary>
	/// The samples of a value over time; the sample at a time is the last one taken at or
	/// before it.
	/// </summary>
	[Serializable]
	public class SampleStream
	{
		readonly SortedList<DateTime, Sample> samples = new SortedList<DateTime, Sample>();

		public void Add(Sample sample)
		{
			lock (samples)
			{
				samples[sample.Time] = sample;
			}
		}

		/// <summary>
		/// Gets the sample at the time, or a not-available one before the first.
		/// </summary>
		public Sample this[DateTime time]
		{
			get
			{
				lock (samples)
				{
					Sample found = null;
					foreach (KeyValuePair<DateTime, Sample> entry in samples)
					{
						if (entry.Key > time)
						{
							break;
						}
						found = entry.Value;
					}
					return found ?? new Sample(SampleTypeCode.None, time, null, Quality.NotAvailable);
				}
			}
		}
	}
}
