using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Split expression, split a string with a delimiters and put the split string into an &lt;array> element
    /// </summary>
    class Split : IExpression
    {
        /// <summary>
        /// &lt;array> element
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Expressions for the string to be split
        /// </summary>
        private IExpression mSourceString;

        /// <summary>
        /// Expression for the delimiters
        /// </summary>
        private IExpression mDelimiters;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="anArray">&lt;array> element</param>
        /// <param name="aSourceString">Expression for source string</param>
        /// <param name="aDelimiter">Expression for delimiters</param>
        public Split(ArraySection anArray, IExpression aSourceString, IExpression aDelimiter)
        {
            mArraySection = anArray;
            mSourceString = aSourceString;
            mDelimiters = aDelimiter;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the string with split string and add them to array
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // The array is cleared first, so each resolve replaces the earlier split rather than
            // adding to it.
            mArraySection.RemoveElements();
            string lSourceString = mSourceString.Resolve();
            string[] lDelimiters = new string[] { mDelimiters.Resolve() };
            // Empty parts are kept, so the indices follow positions: "a,,b" split on "," gives
            // 0="a", 1="", 2="b".
            string[] lSplitString = lSourceString.Split(lDelimiters, StringSplitOptions.None);
            int lIndex = 0;
            foreach (string lString in lSplitString)
            {
                string lIndexName = string.Format("{0}", lIndex);
                StringElement lStringElement = new StringElement(mArraySection);
                lStringElement["name"] = new Content(lIndexName);
                lStringElement["name"].Expression = new Literal(lIndexName);
                // The name is evaluated before the value, so the element can be found by its index
                // name.
                lStringElement["name"].Evaluate();
                // Each part is trimmed, in both the definition and the literal.
                lStringElement.Definition = lString.Trim();
                lStringElement.Expression = new Literal(lString.Trim());
                lStringElement.Evaluate();
                lIndex++;
            }
            // The result is the filled array; the expression itself gives null.
            return Result.NullResult;
        }

        /// <summary>
        /// Resolve again as split patten is same to split result
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }
    }
}
