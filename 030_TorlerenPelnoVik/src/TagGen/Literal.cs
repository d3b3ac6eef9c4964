using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Expression resolve to a string literal.
    /// </summary>
    class Literal : IExpression
    {
        /// <summary>
        /// Literal value
        /// </summary>
        private StringResult mString;

        /// <summary>
        /// Literal pattern value
        /// </summary>
        private StringResult mStringPattern;

        /// <summary>
        /// Empty string literal
        /// </summary>
        private static Literal theEmptyString = new Literal(string.Empty);

        /// <summary>
        /// Construcotr
        /// </summary>
        /// <param name="anInitialValue">Literal initial value</param>
        public Literal(string anInitialValue)
        {
            // Escape the %, \ characters for pattern of literal
            mString = new StringResult(anInitialValue);
            // Backslashes are doubled before percent signs are escaped; in the other order the
            // escape added before % would be doubled again. For example a%b\c becomes a\%b\\c.
            anInitialValue = anInitialValue.Replace("\\", "\\\\");
            anInitialValue = anInitialValue.Replace("%", "\\%");
            mStringPattern = new StringResult(anInitialValue);
        }

        /// <summary>
        /// Static empty literal
        /// </summary>
        public static IExpression Empty
        {
            // One shared empty literal is returned; it holds no mutable state.
            get { return (IExpression)theEmptyString; }
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            // A literal has no element name, and asking for one throws.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the string in string literal value
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            return mString;
        }

        /// <summary>
        /// Resolve the string in string literal pattern
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return mStringPattern;
        }
    }
}
