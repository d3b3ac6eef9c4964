/*
 * Wraps a float as a Result: any nonzero value, NaN included, is true, and AsNumber returns the
 * value unchanged.
 */
namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		internal class NumberResult : Result
		{
			#region Private attributes

			private float mValue;

			#endregion Private attributes

			#region Constructors

			public NumberResult(float anInitial)
			{
				mValue = anInitial;
			}

			#endregion Constructors

			#region Public properties

			public float Value
			{
				get { return mValue; }
				set { mValue = value; }
			}

			#endregion Public properties

			#region Protected methods

			protected override bool AsBoolean()
			{
				return (mValue != 0);
			}

			protected override string AsString()
			{
				// The general format follows the current culture, e.g. 2.5 gives "2.5", or "2,5"
				// where a comma is the decimal separator.
				return string.Format("{0:g}", mValue);
			}

			protected override float AsNumber()
			{
				return mValue;
			}

			#endregion Protected methods
		}
	}
}
