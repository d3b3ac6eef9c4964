/*
 * Wraps one bool as a Result: AsBoolean returns it, AsString gives "true" or "false", and AsNumber
 * gives 1 or 0, so a true value read as a number is 1.
 */
namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		internal class BoolResult : Result
		{
			#region Private attributes

			private bool mValue;

			#endregion Private attributes

			#region Constructors

			public BoolResult(bool anInitial)
			{
				mValue = anInitial;
			}

			#endregion Constructors

			#region Public properties

			public bool Value
			{
				get { return mValue; }
				set { mValue = value; }
			}

			#endregion Public properties

			#region Protected methods

			protected override bool AsBoolean()
			{
				return mValue;
			}

			protected override string AsString()
			{
				return (!mValue) ? "false" : "true";
			}

			protected override float AsNumber()
			{
				return (mValue) ? 1 : 0;
			}

			#endregion Protected methods
		}
	}
}
