/*
 * Copies the given samples once into a fixed array, so later additions to or removals from the
 * source sequence do not change the collection; count, indexer and enumeration all read that
 * array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Vellelia.Runtime.Data.Samples
{
	/// <summary>
	/// A segment of samples, as it crosses the connection.
	/// </summary>
	[Serializable]
	public sealed class SampleCollection : ISampleCollection
	{
		readonly ISample[] samples;

		public SampleCollection(IEnumerable<ISample> samples)
		{
			if (samples == null)
				throw new ArgumentNullException("samples");

			this.samples = new List<ISample>(samples).ToArray();
		}

		public int Count
		{
			get { return samples.Length; }
		}

		public ISample this[int index]
		{
			// An index outside 0 to Count - 1 throws IndexOutOfRangeException.
			get { return samples[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return samples.GetEnumerator();
		}
	}
}
