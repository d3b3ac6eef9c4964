using System.Collections.Generic;

namespace Torleren.PelnoVik.TagGen
{
    using System;

    /// <summary>
    /// Convert a string to &lt;array> element
    /// </summary>
    class ToProperty : IExpression
    {
        /// <summary>
        /// &lt;array> element
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Expression returns the string
        /// </summary>
        private IExpression mSourceString;

        /// <summary>
        /// Expression returns the delimiter string
        /// </summary>
        private IExpression mDelimiter;

        /// <summary>
        /// Expression returns the string separator
        /// </summary>
        private IExpression mSeparator;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="anArray">&lt;array> element</param>
        /// <param name="aSourceString">Expression returns string</param>
        /// <param name="aSeparator">Expression returns separator</param>
        /// <param name="aDelimiter">Expression returns delimiter</param>
        public ToProperty(ArraySection anArray, IExpression aSourceString, IExpression aSeparator, IExpression aDelimiter)
        {
            mArraySection = anArray;
            mSourceString = aSourceString;
            mDelimiter = aDelimiter;
            mSeparator = aSeparator;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Convert the string to array by split 
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // The array is cleared first, so each resolve replaces the earlier content.
            mArraySection.RemoveElements();
            string lCombineString = mSourceString.Resolve();
            string[] lDelimiters = new string[] { mDelimiter.Resolve() };
            string[] lSeparator = new string[] { mSeparator.Resolve() };
            // Empty items are dropped, so "a=1;;b=2" gives two entries.
            string[] lSplit = lCombineString.Split(lDelimiters, StringSplitOptions.RemoveEmptyEntries);
            List<StringElement> lTempElements = new List<StringElement>();
            foreach (string lItem in lSplit)
            {
                // The limit of 2 keeps later separators in the value: "k=a=b" gives key "k" and
                // value "a=b".
                string[] lKeyValues = lItem.Trim().Split(lSeparator, 2, StringSplitOptions.None);
                string lIndexName = string.Empty;
                string lValue  = string.Empty;
                if (0 != lKeyValues.Length)
                {
                    // An item with no separator uses its own text as both key and value.
                    if (1 == lKeyValues.Length)
                    {
                        lIndexName =lKeyValues[0].Trim();
                        lValue = lIndexName;
                    }
                    else if (2 == lKeyValues.Length)
                    {
                        lIndexName = lKeyValues[0].Trim();
                        lValue = lKeyValues[1].Trim();
                    }
                    else if (2 < lKeyValues.Length)
                    {
                        // No element from this call is evaluated, and the loop stops.
                        lTempElements.Clear();
                        break;
                    }

                    StringElement lElement = new StringElement(mArraySection);
                    lElement["name"] = new Content(lIndexName);
                    lElement["name"].Expression = new Literal(lIndexName);
                    lElement.Definition = lValue;
                    lElement.Expression = new Literal(lValue);
                    lTempElements.Add(lElement);
                }
            }

            // Elements are evaluated only after every item is parsed, so the evaluation happens in
            // one pass at the end.
            foreach (StringElement lElement in lTempElements)
            {
                lElement["name"].Evaluate();
                lElement.Evaluate();
            }
            return Result.NullResult;
        }

        /// <summary>
        /// Pattern treament is same to the string value treatment
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }
    }
}
