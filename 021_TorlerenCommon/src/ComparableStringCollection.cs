using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Torleren.Common
{
	/// <summary>
	/// Defines an expanded StringCollection that can be compared to
	/// another StringCollection based on the collections contents.
	/// </summary>
	/// <remarks>This class was created because we need to compare two polling long name
	/// lists and see if the exist the same.</remarks>
	[Serializable]
	[TypeConverter(typeof(ComparableStringCollectionConverter))]
	public class ComparableStringCollection : StringCollection
	{
		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		/// <param name="obj">The Object to compare with the current Object.</param>
		/// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
		public override bool Equals(Object obj)
		{
			ComparableStringCollection objAsStr = obj as ComparableStringCollection;

			// Make sure the passed object is a StringCollection and has the same number of 
			// elements as the current string collection
			if (objAsStr == null || objAsStr.Count != this.Count)
				return false;

			return compareContents(objAsStr);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current Object.</returns>
		public override int GetHashCode()
		{
			int hashCode = 0;
			for (int i = 0; i < this.Count; i++)
			{
				if (base[i] != null)
					hashCode ^= base[i].GetHashCode();
			}
			return hashCode;
		}


		/// <summary>
		/// Trims this instance.
		/// </summary>
		/// <param name="removeEmptyValues">
		/// If StringCollection contains 1 or more empty/null values after trim operation, remove them from the collection.
		/// </param>
		/// <returns></returns>
		public ComparableStringCollection Trim(bool removeEmptyValues)
		{
			ComparableStringCollection trimmedSc = new ComparableStringCollection();

			// Iterate over all the values in this collection, trimming each
			// and skipping any null values
			foreach (String value in this)
			{
				// We add the value's trimmed value unless it is empty
				// and the removeEmptyValues flag is set
				if (value != null)
				{
					String trimmedValue = value.Trim();

					if (!removeEmptyValues || trimmedValue.Length > 0)
					{
						trimmedSc.Add(trimmedValue);
					}
				}
			}

			return trimmedSc;
		}

		/// <summary>
		/// Compares the contents.
		/// </summary>
		/// <param name="collectionToCompare">The collection to compare.</param>
		/// <returns></returns>
		private bool compareContents(ComparableStringCollection collectionToCompare)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (collectionToCompare[i] != this[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
