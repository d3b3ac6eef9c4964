using System;

namespace Torleren.Common
{
	/// <summary>
	/// API for common array-handling logic.
	/// </summary>
	public static class ArrayHelper
	{
		/// <summary>
		/// Performs deeper checking for array equality.
		/// </summary>
		/// <param name="array1">An array to compare equality for.</param>
		/// <param name="array2">The array to compare with <paramref name="array1"/> for equality.</param>
		/// <returns>
		/// <see langword="True"/> if the arrays are of the same length and contain values which compare as equal in the same
		/// order.  <see langword="False"/> otherwise.
		/// </returns>
		public static bool Compare(System.Array array1, System.Array array2)
		{
			#region parameter tests

			// Two nulls are equal, and a null never equals a non-null array.
			if (array1 == null && array2 == null)
				return true;
			else if (array1 == null)
				return false;
			else if (array2 == null)
				return false;

			// Only one-dimensional arrays are accepted, since values are read with a single index.
			if (array1.Rank > 1)
				throw new RankException("Parameter 'array1' is a multidimensional array.");
			if (array2.Rank > 1)
				throw new RankException("Parameter 'array2' is a multidimensional array.");

			#endregion

			// Arrays of different element types can still compare equal if their elements report
			// equality.
			if (array1.Length != array2.Length)
				return false;

			for (int i = 0; i < array1.Length; i++)
			{
				// A null element equals only a null element in the same position.
				if (!object.Equals(array1.GetValue(i), array2.GetValue(i)))
					return false;
			}

			return true;
		}
	}
}
