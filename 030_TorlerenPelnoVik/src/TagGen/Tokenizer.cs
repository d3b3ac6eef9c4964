using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Torleren.PelnoVik.TagGen.Resources;


namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// A tokenizer that cuts up input into actual tokens used by the parser.
	/// </summary>
	internal class Tokenizer
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aDefinition">The template definition.</param>
		public Tokenizer(string aDefinition)
		{
			Definition = aDefinition;
		}

		/// <summary>
		/// Default constructor. Needs the <see cref="Definition"/> property to be set.
		/// </summary>
		public Tokenizer()
		{
		}

		#region Properties 

		/// <summary>
		/// The template definition to parse.
		/// </summary>
		public string Definition
		{
			get
			{
				return mDefinition;
			}
			set
			{
				mDefinition = value;
				Reset();
			}
		}

		/// <summary>
		/// Gets the last known position in the definition string.
		/// </summary>
		public string Remainder
		{ 
			get
			{
				return mRemainder;
			}
		}

		#endregion // Properties 

		#region Public methods 

		/// <summary>
		/// Gets the next string token.
		/// </summary>
		/// <exception cref="TemplateException">A syntax error is detected in the template definition.</exception>
		/// <param name="rTokenType">The type of the next token <see cref="TokenType"/>.</param>
		/// <param name="rString">The string</param>
		/// <param name="aLastTokenType">The type of the last token returned. Used to disambiguate some 
		/// token type values.</param>
		/// <returns>True if another token was found, false otherwise. The definition was completely parsed.</returns>
		public bool GetNextStringToken(ref TokenType rTokenType, ref string rString, TokenType aLastTokenType)
		{
			bool rc = false;
			rTokenType = TokenType.None;
			rString = string.Empty;

			// A null or empty remainder means the definition is used up; false is returned without
			// throwing, so callers loop until false.
			if (null == mRemainder || string.Empty == mRemainder)
			{
				return false;
			}

			// Order matters: reference patterns are tried before function and literal patterns,
			// and the first pattern that matches decides the token type.
			if (theReferencePattern.IsMatch(mRemainder))
			{
				// Whitespace right after a reference would otherwise be swallowed by the leading
				// \s* of the next reference pattern, so it is kept as its own literal token to
				// preserve spacing between adjacent references.
				if ((TokenType.Reference == aLastTokenType || TokenType.ArrayReference == aLastTokenType)
					&& theSpaceLiteralPattern.IsMatch(mRemainder))
				{
					Match match = theSpaceLiteralPattern.Match(mRemainder);
					rTokenType = TokenType.Literal;
					rString = match.Groups["spaceliteral"].Value;
					mRemainder = match.Groups["remainder"].Value;
				}
				else
				{
					Match match = theReferencePattern.Match(mRemainder);
					rTokenType = TokenType.Reference;
					rString = match.Groups["reference"].Value;
					mRemainder = match.Groups["remainder"].Value;
				}
				rc = true;
			}
			else if (theArrayReferencePattern.IsMatch(mRemainder))
			{
				if ((TokenType.Reference == aLastTokenType || TokenType.ArrayReference == aLastTokenType)
					&& theSpaceLiteralPattern.IsMatch(mRemainder))
				{
					Match match = theSpaceLiteralPattern.Match(mRemainder);
					rTokenType = TokenType.Literal;
					rString = match.Groups["spaceliteral"].Value;
					mRemainder = match.Groups["remainder"].Value;
				}
				else
				{
					Match match = theArrayReferencePattern.Match(mRemainder);
					rTokenType = TokenType.ArrayReference;
					rString = match.Groups["reference"].Value;
					mRemainder = match.Groups["remainder"].Value;
				}
				rc = true;
			}
			else if (theSubStringPattern.IsMatch(mRemainder))
			{
				Match match = theSubStringPattern.Match(mRemainder);
				rTokenType = TokenType.SubString;
				rString = match.Groups["substringparams"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theJoinPattern.IsMatch(mRemainder))
			{
				Match match = theJoinPattern.Match(mRemainder);
				rTokenType = TokenType.Join;
				rString = match.Groups["joinparams"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theDataHashPattern.IsMatch(mRemainder))
			{
				Match match = theDataHashPattern.Match(mRemainder);
				rTokenType = TokenType.DataHash;
				rString = match.Groups["datahashparam"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theForcedLiteralPattern.IsMatch(mRemainder))
			{
				// A doubled brace "{{" or "}}" yields a single brace as literal text, so braces
				// can appear in output without starting a reference.
				Match match = theForcedLiteralPattern.Match(mRemainder);
				rTokenType = TokenType.Literal;
				// Only the first of the two brace characters is kept, for example "{{" becomes
				// "{".
				rString = match.Groups["forced"].Value.Substring(0, 1);
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theLiteralPattern.IsMatch(mRemainder))
			{
				Match match = theLiteralPattern.Match(mRemainder);
				rTokenType = TokenType.Literal;
				rString = match.Groups["literal"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else
			{
				// The unparsed remainder is attached to the exception so the error can point at
				// where parsing stopped.
				TemplateException te = new TemplateException(Localised.Syntax);
				te.Definition = mRemainder;
				throw te;
			}

			return rc;
		}

		/// <summary>
		/// Gets the next numeric token.
		/// </summary>
		/// <exception cref="TemplateException">A syntax error is detected in the template definition.</exception>
		/// <param name="rTokenType">The type of the next token <see cref="TokenType"/>.</param>
		/// <param name="rString">The string</param>
		/// <returns>True if another token was found, false otherwise. The definition was completely parsed.</returns>
		public bool GetNextNumericToken(ref TokenType rTokenType, ref string rString)
		{
			bool rc = false;
			rTokenType = TokenType.None;
			rString = string.Empty;

			if (null == mRemainder || string.Empty == mRemainder)
			{
				return false;
			}

			// Numeric parsing accepts references and array references so that calculations can use
			// field values as operands.
			if (theReferencePattern.IsMatch(mRemainder))
			{
				Match match = theReferencePattern.Match(mRemainder);
				rTokenType = TokenType.Reference;
				rString = match.Groups["reference"].Value;
				// For example "{a}+2" gives Reference "a" then leaves "+2" for the operator
				// pattern.
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theArrayReferencePattern.IsMatch(mRemainder))
			{
				Match match = theArrayReferencePattern.Match(mRemainder);
				rTokenType = TokenType.ArrayReference;
				rString = match.Groups["reference"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theNumberPattern.IsMatch(mRemainder))
			{
				Match match = theNumberPattern.Match(mRemainder);
				rTokenType = TokenType.Number;
				rString = match.Groups["number"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theOperatorPattern.IsMatch(mRemainder))
			{
				Match match = theOperatorPattern.Match(mRemainder);
				rTokenType = TokenType.Operator;
				rString = match.Groups["operator"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else
			{
				TemplateException te = new TemplateException(Localised.Syntax);
				te.Definition = mRemainder;
				throw te;
			}

			return rc;
		}

		/// <summary>
		/// Gets the next function token.
		/// </summary>
		/// <exception cref="TemplateException">A syntax error is detected in the template definition.</exception>
		/// <param name="rTokenType">The type of the next token <see cref="TokenType"/>.</param>
		/// <param name="rParameters">The function parameters.</param>
		/// <returns>True if another token was found, false otherwise. The definition was completely parsed.</returns>
		public bool GetNextFunctionToken(ref TokenType rTokenType, ref string rParameters)
		{
			bool rc = false;
			rTokenType = TokenType.None;
			rParameters = string.Empty;

			if (null == mRemainder || string.Empty == mRemainder)
			{
				return false;
			}

			// Function patterns are anchored at both ends and have no remainder group, so the
			// whole remaining text must be a single function call and the remainder is never
			// advanced here.
			if (theSplitPattern.IsMatch(mRemainder))
			{
				Match match = theSplitPattern.Match(mRemainder);
				rTokenType = TokenType.Split;
				rParameters = match.Groups["splitparams"].Value;
				rc = true;
			}
			else if (theToPropertyPattern.IsMatch(mRemainder))
			{
				Match match = theToPropertyPattern.Match(mRemainder);
				rTokenType = TokenType.ToProperty;
				rParameters = match.Groups["propertyparams"].Value;
				rc = true;
			}
			else if (theSelectPattern.IsMatch(mRemainder))
			{
				Match match = theSelectPattern.Match(mRemainder);
				rTokenType = TokenType.Select;
				rParameters = match.Groups["selectparams"].Value;
				rc = true;
			}
			else if (theConcatPattern.IsMatch(mRemainder))
			{
				Match match = theConcatPattern.Match(mRemainder);
				rTokenType = TokenType.Concat;
				rParameters = match.Groups["concatparams"].Value;
				rc = true;

			}
			else
			{
				TemplateException te = new TemplateException(Localised.Syntax);
				te.Definition = mRemainder;
				throw te;
			}


			return rc;
		}

		/// <summary>
		/// Gets the next boolean token.
		/// </summary>
		/// <exception cref="TemplateException">A syntax error is detected in the template definition.</exception>
		/// <param name="rTokenType">The type of the next token <see cref="TokenType"/>.</param>
		/// <param name="rText">The text of the token.</param>
		/// <returns>True if another token was found, false otherwise. The definition was completely parsed.</returns>
		public bool GetNextBooleanToken(ref TokenType rTokenType, ref string rText)
		{
			bool rc = false;
			rTokenType = TokenType.None;
			rText = string.Empty;

			if (null == mRemainder || string.Empty == mRemainder)
			{
				return false;
			}

			// Quote delimited condition
			if (theConditionPattern.IsMatch(mRemainder))
			{
				Match match = theConditionPattern.Match(mRemainder);
				rTokenType = TokenType.Condition;
				rText = match.Groups["condition"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theSelectConditionPattern.IsMatch(mRemainder))
			{
				Match match = theSelectConditionPattern.Match(mRemainder);
				rTokenType = TokenType.Condition;
				rText = match.Groups["condition"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theOperationPattern.IsMatch(mRemainder))
			{
				Match match = theOperationPattern.Match(mRemainder);
				rTokenType = TokenType.Operation;
				rText = match.Groups["operation"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theSingleConditionPattern.IsMatch(mRemainder))
			{
				Match match = theSingleConditionPattern.Match(mRemainder);
				rTokenType = TokenType.Condition;
				rText = match.Groups["condition"].Value;
				mRemainder = string.Empty;
				rc = true;
			}
			else if (theReferencePattern.IsMatch(mRemainder))
			{
				Match match = theReferencePattern.Match(mRemainder);
				rTokenType = TokenType.Reference;
				rText = match.Groups["reference"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theArrayReferencePattern.IsMatch(mRemainder))
			{
				Match match = theArrayReferencePattern.Match(mRemainder);
				rTokenType = TokenType.ArrayReference;
				rText = match.Groups["reference"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theForcedLiteralPattern.IsMatch(mRemainder))
			{
				Match match = theForcedLiteralPattern.Match(mRemainder);
				rTokenType = TokenType.Literal;
				rText = match.Groups["forced"].Value.Substring(0, 1);
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else if (theLiteralPattern.IsMatch(mRemainder))
			{
				Match match = theLiteralPattern.Match(mRemainder);
				rTokenType = TokenType.Literal;
				rText = match.Groups["literal"].Value;
				mRemainder = match.Groups["remainder"].Value;
				rc = true;
			}
			else
			{
				TemplateException te = new TemplateException(Localised.Syntax);
				te.Definition = mRemainder;
				throw te;
			}


			return rc;
		}

		/// <summary>
		/// Resets the internal state of the template to start pointing at the 
		/// beginning of the definition string, as found in the <see cref="Definition"/> property. 
		/// </summary>
		public void Reset()
		{
			// Setting Definition calls this, so assigning a new definition always restarts
			// tokenizing from its beginning.
			mRemainder = mDefinition;
		}

		#endregion // Public methods 

		#region Public static methods 

		/// <summary>
		/// Break array reference token into array name and locator and locator mode.
		/// </summary>
		/// <param name="anArrayReference">The array reference token.</param>
		/// <param name="rArrayName">The array name.</param>
		/// <param name="rLocator">The locator.</param>
		/// <param name="rLookupMode">The lookup mode.</param>
		/// <returns>True if anArrayReference contains a valid array reference, otherwise false.</returns>
		public static bool SplitArrayReference(string anArrayReference, ref string rArrayName, ref string rLocator, ref LookupMode rLookupMode)
		{
			// The array name is the leading run of word characters, dots and dashes; the rest must
			// be exactly one bracketed key or one parenthesised pattern.
			if (!theArrayNamePattern.IsMatch(anArrayReference))
			{
				return false;
			}

			Match match = theArrayNamePattern.Match(anArrayReference);

			rArrayName = match.Groups["arrayname"].Value;
			string remainder = match.Groups["remainder"].Value;
			bool rc = false;

			// Square brackets select lookup by exact key, parentheses select lookup by key
			// pattern; any other suffix returns false and leaves rLookupMode and rLocator
			// unchanged.
			if (theLookupByKey.IsMatch(remainder))
			{
				match = theLookupByKey.Match(remainder);
				rLookupMode = LookupMode.ByKey;
				rLocator = match.Groups["key"].Value;
				rc = true;
			}
			else if (theLookupByKeyMatchPattern.IsMatch(remainder))
			{
				match = theLookupByKeyMatchPattern.Match(remainder);
				rLookupMode = LookupMode.ByKeyPattern;
				rLocator = match.Groups["key"].Value;
				rc = true;
			}

			return rc;
		}

		/// <summary>
		/// Transforms supported wildcard patterns %d, %e, %h, %s, *, . and ? into a matching 
		/// regular expression pattern.
		/// </summary>
		/// <param name="aPattern">The wildcard pattern.</param>
		/// <param name="aRegExp">Contains the regular expression reflecting the wildcard pattern
		/// if successful, otherwise aPattern unchanged.</param>
		/// <returns>True if the tranformation succeeded, false otherwise.</returns>
		public static bool TransformPatternToRegularExpression(string aPattern, out string aRegExp)
		{
			// The pattern is anchored so the resulting expression must match the whole value, for
			// example "AB%d" becomes "^AB\d+$".
			aRegExp = string.Format("^{0}$", aPattern);

			// A Regex.Replace failure is reported as false; aRegExp then holds whatever the
			// replacements had produced so far, not aPattern unchanged.
			try
			{
				// Each replacement skips a wildcard preceded by a backslash, so "\*" stays a
				// literal star. The (^|[^\\]) group consumes the preceding character, so directly
				// adjacent wildcards such as "**" are not all replaced in one pass.
				foreach (KeyValuePair<Regex,string> pair in theTransformPatternMap)
				{
					aRegExp = pair.Key.Replace(aRegExp, pair.Value);
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Transform a regular expression pattern to a wilcard "percent" pattern ("%").
		/// </summary>
		/// <param name="aString">The regular expression pattern to transform.</param>
		/// <returns>The transformed pattern.</returns>
		public static string Reference2Percentage(string aString)
		{
			if (null == aString || string.Empty == aString)
			{
				return string.Empty;
			}
			// Every occurrence of the any-literal pattern text is replaced by "%", turning a
			// generated expression back into its wildcard form.
			return aString.Replace((string)Result.AnyLiteralPattern, "%");
		}

		#endregion // Public static methods

		#region Private data members 

		private string mDefinition = string.Empty;
		private string mRemainder = string.Empty;

		#endregion // Private data members 

		#region Private static members 

		/// <summary>
		/// [\w.-] allows names like "a.b-c"; braces around the name are required and leading
		/// whitespace is skipped.
		/// </summary>
		private static Regex theReferencePattern = new Regex("^\\s*{(?<reference>[\\w.-]+)}(?<remainder>.*)$");
		private static Regex theArrayReferencePattern = new Regex("^\\s*{(?<reference>[\\w.-]+(\\[[^\\s}{]+\\]|\\([^\\s}{]+\\)))}(?<remainder>.*)$");
		private static Regex theForcedLiteralPattern = new Regex("^(?<forced>\\{\\{|\\}\\})(?<remainder>.*)$");
		private static Regex theSpaceLiteralPattern = new Regex("^(?<spaceliteral>\\s+)(?<remainder>.*)$");
		/// <summary>
		/// The literal stops at any brace, so literal text always ends where a reference or forced
		/// literal begins.
		/// </summary>
		private static Regex theLiteralPattern = new Regex("^(?<literal>[^{}]+)(?<remainder>.*)$");

		private static Regex theNumberPattern = new Regex("^\\s*(?<number>[\\d,.]+)(?<remainder>.*)$");
		private static Regex theOperatorPattern = new Regex("^\\s*(?<operator>[+-/*()])(?<remainder>.*)$");

		private static Regex theSplitPattern = new Regex("^\\s*{Split\\(\\s*(?<splitparams>'.+'\\s*,\\s*'.+')\\s*\\)}$", RegexOptions.IgnoreCase);
		private static Regex theToPropertyPattern = new Regex("^\\s*{ToProperty\\(\\s*(?<propertyparams>'.+'\\s*,\\s*'.+'\\s*,\\s*'.+')\\s*\\)}$", RegexOptions.IgnoreCase);
		private static Regex theSubStringPattern = new Regex("^\\s*{SubString\\(\\s*(?<substringparams>'.+'\\s*,\\s*'.+'\\s*,\\s*'.+')\\s*\\)}(?<remainder>.*)$", RegexOptions.IgnoreCase);
		private static Regex theJoinPattern = new Regex("^\\s*{Join\\(\\s*(?<joinparams>'[^']+'\\s*,\\s*'[^']*'\\s*,\\s*'[^']*')\\s*\\)}(?<remainder>.*)$", RegexOptions.IgnoreCase);
		private static Regex theSelectPattern = new Regex("^\\s*{Select\\(\\s*(?<selectparams>'.+'\\s*,\\s*'.+')\\s*\\)}$", RegexOptions.IgnoreCase);
		private static Regex theConcatPattern = new Regex("^\\s*{Concat\\(\\s*(?<concatparams>'.+'\\s*(,\\s*'.+')*)\\s*\\)}$", RegexOptions.IgnoreCase);
		private static Regex theDataHashPattern = new Regex("^\\s*{DataHash\\(\\s*(?<datahashparam>{[\\w.-]+})\\s*\\)}(?<remainder>.*)$", RegexOptions.IgnoreCase);

		private static Regex theArrayNamePattern = new Regex("^(?<arrayname>[\\w.-]+)(?<remainder>.*)$");
		private static Regex theLookupByKey = new Regex("^\\[(?<key>[^\\s]+)\\]$");
		private static Regex theLookupByKeyMatchPattern = new Regex("^\\((?<key>[^\\s]+)\\)$");


		// regular pattern -> Regex expression
		private static Dictionary<Regex, string> theTransformPatternMap = new Dictionary<Regex, string>
		{
			{new Regex("(^|[^\\\\])%d"), "${1}\\d+"}, // supported wildcard expressions
			{new Regex("(^|[^\\\\])%e"), "${1}0[0-7]+"}, 
			{new Regex("(^|[^\\\\])%h"), "${1}0x[0-9a-fA-F]+"}, 
			{new Regex("(^|[^\\\\])\\."), "${1}\\."}, 
			{new Regex("(^|[^\\\\])\\*"), "${1}.*"}, 
			{new Regex("(^|[^\\\\])%s"), "${1}.*"}, 
			{new Regex("(^|[^\\\\])\\?"), "${1}."}, 
		};

		private static Regex theConditionPattern = new Regex("^\\s*'(?<condition>[^']+)'(?<remainder>.*)$");
		private static Regex theSelectConditionPattern = new Regex("^\\s*\"(?<condition>[^\"]+)\"(?<remainder>.*)$");
		private static Regex theOperationPattern = new Regex("^\\s*(?<operation>AND|OR|NOT|\\(|\\))([\\s]+)(?<remainder>.*)$", RegexOptions.IgnoreCase);
		private static Regex theSingleConditionPattern = new Regex("^(?<condition>[^=]+=[^=]*)$");

		#endregion // Private static members
	}
}
