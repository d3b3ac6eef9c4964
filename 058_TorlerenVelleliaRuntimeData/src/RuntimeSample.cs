using System;

namespace Torleren.Vellelia.Runtime.Data
{
	/// <summary>
	/// A typed value of a runtime variable or stream at a time, with its quality.
	/// </summary>
	[Serializable]
	public class Sample
	{
		public Sample(SampleTypeCode sampleTypeCode, DateTime time, object value, Quality quality)
		{
			SampleTypeCode = sampleTypeCode;
			Time = time;
			Value = value;
			Quality = quality;
		}

		public SampleTypeCode SampleTypeCode { get; private set; }
		public DateTime Time { get; private set; }
		public object Value { get; private set; }
		public Quality Quality { get; private set; }

		/// <summary>
		/// Gets whether there is no value at the time.
		/// </summary>
		public bool IsNotAvailable { get { return Quality == Quality.NotAvailable; } }
	}
}
