/*
 * Wraps a string as a Result: it is true only for "true" or "yes" in any letter case, AsString
 * returns it as is, and AsNumber parses it as a float.
 */
using System;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		internal class StringResult : Result
		{
			#region Private attributes

			private string mValue = string.Empty;

			#endregion Private attributes

			#region Constructors

			public StringResult(string anInitial)
			{
				mValue = anInitial;
			}

			#endregion Constructors

			#region Public properties

			public string Value
			{
				get { return mValue; }
				set { mValue = value; }
			}

			#endregion Public properties

			#region Protected methods

			protected override bool AsBoolean()
			{
				return (mValue.ToLower() == "true" || mValue.ToLower() == "yes");
			}

			protected override string AsString()
			{
				return mValue;
			}

			protected override float AsNumber()
			{
				// An empty string counts as 0 instead of failing to parse.
				if (string.Empty == mValue)
				{
					return 0;
				}

				float n = 0;
				try
				{
					// Parses with the current culture; text it rejects, such as "1.5" where a
					// comma is the decimal separator, is read invariantly.
					if (!float.TryParse(mValue, out n))
						n = float.Parse(mValue, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					// Text that neither culture can parse, such as "abc", is reported as an
					// InformationException naming the value.
					InformationException ex = new InformationException(string.Format(Localised.ErrorConvertToNumber, mValue));
					throw ex;
				}

				return n;
			}

			#endregion Protected methods
		}
	}
}
