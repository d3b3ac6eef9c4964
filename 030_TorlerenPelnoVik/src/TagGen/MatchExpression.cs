using System.Text.RegularExpressions;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Pattern match operator
    /// </summary>
    class MatchExpression : IExpression
    {
        /// <summary>
        /// Expression of pattern
        /// </summary>
        private IExpression mPattern;

        /// <summary>
        /// Expression of string
        /// </summary>
        private IExpression mString;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aPattern">Expression of pattern</param>
        /// <param name="aString">Expression of string</param>
        public MatchExpression(IExpression aPattern, IExpression aString)
        {
            mPattern = aPattern;
            mString = aString;
        }

        /// <summary>
        /// Name of this element (not valid)
        /// </summary>
        public string Name
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the pattern matching
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            string pattern = mPattern.Resolve();
            string regx;
            // The template pattern is turned into a regular expression; a pattern that cannot be
            // turned is an information error.
            if (!Tokenizer.TransformPatternToRegularExpression(pattern, out regx))
            {
                throw new InformationException(string.Format(Localised.ErrorTransformPattern, pattern));
            }
            // Matching ignores case, and a new Regex is built on every resolve.
            Regex lpattern = new Regex(regx, RegexOptions.IgnoreCase);
            string value = mString.Resolve();
            return new BoolResult(lpattern.IsMatch(value));
        }

        /// <summary>
        /// Pattern form verification
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // A match result cannot be known at pattern time, so it matches any literal.
            return Result.AnyLiteralPattern;
        }
    }
}
