/*
 * A Result that carries a sequence of StringElement objects, exposed unchanged through Value; its
 * scalar conversions ignore that sequence and give false, an empty string and 0.
 */
using System;
using System.Collections.Generic;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		internal class ArrayResult : Result
		{
			#region Private attributes

			/// <summary>
			/// Stored as given: the constructor keeps the reference without copying it or checking
			/// it for null.
			/// </summary>
			private IEnumerable<StringElement> mStringElements;

			#endregion Private attributes

			#region Constructors

			public ArrayResult(IEnumerable<StringElement> aStringElements)
			{
				mStringElements = aStringElements;
			}

			#endregion Constructors

			#region Public properties

			public IEnumerable<StringElement> Value
			{
				get { return mStringElements; }
			}

			#endregion Public properties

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
