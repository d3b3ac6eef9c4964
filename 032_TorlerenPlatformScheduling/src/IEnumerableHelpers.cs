/*
 * Three ways to change the element type of a sequence: Cast copies into a list with a hard cast,
 * Convert copies only the elements that are already the target type, and ConvertEnumerable wraps
 * the source lazily without copying.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
	public static class IEnumerableHelpers
	{
		/// <summary>
		/// The whole input is read at once, and an InvalidCastException is thrown at the first
		/// element that is not a TDestination.
		/// </summary>
		public static IEnumerable<TDestination> Cast<TSource, TDestination>(IEnumerable<TSource> inlist)
			where TDestination : TSource
		{
			List<TDestination> list = new List<TDestination>();
			foreach (TSource source in inlist)
			{
				list.Add((TDestination)source);
			}
			return list;
		}

		/// <summary>
		/// Elements that are null or not a TDestination are dropped, so the result can be shorter
		/// than the input, for example two of three items.
		/// </summary>
		public static IEnumerable<TDestination> Convert<TSource, TDestination>(IEnumerable<TSource> inlist)
			where TSource : class 
			where TDestination : class
		{
			List<TDestination> list = new List<TDestination>();
			foreach(TSource source in inlist)
			{
				TDestination destination = source as TDestination;
				if (destination != null)
				{
					list.Add(destination);
				}
			}
			return list;
		}

		public class ConvertEnumerable<TSource, TDestination> : IEnumerable<TDestination>
			where TSource : class 
			where TDestination : class
		{
			private IEnumerable<TSource> inlist;
			public ConvertEnumerable(IEnumerable<TSource> list)
			{
				this.inlist = list;
			}

			#region IEnumerable<TDestination> Members

			/// <summary>
			/// The wrapped sequence is read again on each enumeration, and elements of another type
			/// are yielded as null instead of being dropped.
			/// </summary>
			public IEnumerator<TDestination> GetEnumerator()
			{
				foreach (TSource item in inlist)
				{
					yield return item as TDestination;
				}
			}

			#endregion

			#region IEnumerable Members

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				foreach (TSource item in inlist)
				{
					yield return item as TDestination;
				}
			}

			#endregion	
		}
	}
}
