/*
 * Reverses natural order by comparing y to x, so a SortedDictionary built with it, as DRStates is,
 * enumerates its keys from highest to lowest.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
	public class DescendingComparer<T> : IComparer<T> where T : System.IComparable<T>
	{
		public int Compare(T x, T y)
		{
			return y.CompareTo(x);
		}
	}
}
