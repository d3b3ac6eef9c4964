/*
 * The empty Result: it holds no value and converts to false, an empty string and 0; only code in
 * this assembly can construct it.
 */
using System;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		internal class NullResult : Result
		{
			#region Constructors

			internal NullResult()
			{
			}

			#endregion Constructors

			#region Protected methods

			protected override bool AsBoolean()
			{
				return false;
			}

			protected override string AsString()
			{
				return String.Empty;
			}

			protected override float AsNumber()
			{
				return 0;
			}

			#endregion Protected methods
		}
	}
}
