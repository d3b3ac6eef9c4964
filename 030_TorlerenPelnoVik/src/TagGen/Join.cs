using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Combine string elements of an &lt;array> into one &lt;string>
    /// </summary>
    class Join : IExpression
    {
        /// <summary>
        /// Expression represent the array to operator
        /// </summary>
        private IExpression mSource;

        /// <summary>
        /// Expression the string separator
        /// </summary>
        private IExpression mSeparator;

        /// <summary>
        /// Expression the string delimiters
        /// </summary>
        private IExpression mDelimiter;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="aSource">Expression that return the array to operator</param>
        /// <param name="aSeparator">Expression return the string separator</param>
        /// <param name="aDelimiter">Expression return the string delimiters</param>
        public Join(IExpression aSource, IExpression aSeparator, IExpression aDelimiter)
        {
            mSource = aSource;
            mDelimiter = aDelimiter;
            mSeparator = aSeparator;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { return mSource.Name; }
        }

        /// <summary>
        /// Resolve the operation, make string with string element names and separator and delimiters
        /// </summary>
        /// <returns>Resolve result, string</returns>
        public Result Resolve()
        {
            // A source that does not resolve to an array gives an empty string rather than an
            // error.
            IEnumerable<StringElement> lElements = ((mSource.Resolve() as ArrayResult)?.Value);
            string lSeparator = mSeparator.Resolve();
            string lDelimiter = mDelimiter.Resolve();
            string lResult = string.Empty;
            if (null != lElements)
            {
                var lpa = lElements.Select(s =>
                {
                    // Elements with a blank value write only the name, with no separator after it.
                    if (string.IsNullOrWhiteSpace(s.CurrentValue))
                    {
                        return s.Name;
                    }
                    // "a" = " 1 " with separator "=" and delimiter ";" next to a blank "b" gives
                    // "a=1;b".
                    return s.Name + lSeparator + ((string)s.CurrentValue).Trim();
                });
                lResult = string.Join(lDelimiter, lpa);
            }
            return new StringResult(lResult);
        }

        /// <summary>
        /// Resolve with pattern
        /// </summary>
        /// <returns>result of resolving the operation at the pattern stage</returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }
    }
}
