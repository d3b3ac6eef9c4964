namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Value of an evaluated expression: a string, number, boolean, array or null. Each kind
		/// converts itself to the three scalar types, so expressions read their operands through
		/// the implicit conversions.
		/// </summary>
		internal abstract class Result
		{
			#region Private attributes

			private static readonly Result theNullResult = new NullResult();

			/// <summary>
			/// "%s" is the wildcard for any text in template patterns (see
			/// Tokenizer.TransformPatternToRegularExpression), so an unknown value matches anything.
			/// </summary>
			private static readonly Result theAnyLiteralPattern = new StringResult("%s");

			#endregion Private attributes

			#region Public properties

			public static Result NullResult
			{
				get { return theNullResult; }
			}

			public static Result AnyLiteralPattern
			{
				get { return theAnyLiteralPattern; }
			}

			#endregion Public properties

			#region Conversions

			public static implicit operator string(Result aResult)
			{
				return aResult.AsString();
			}

			public static implicit operator float(Result aResult)
			{
				return aResult.AsNumber();
			}

			public static implicit operator bool(Result aResult)
			{
				return aResult.AsBoolean();
			}

			public static implicit operator Result(string aString)
			{
				return new StringResult(aString);
			}

			public override string ToString()
			{
				return AsString();
			}

			#endregion Conversions

			#region Protected methods

			protected abstract bool AsBoolean();

			protected abstract string AsString();

			protected abstract float AsNumber();

			#endregion Protected methods
		}
	}
}
