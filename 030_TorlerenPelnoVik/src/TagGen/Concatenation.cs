using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Concatenate two expression result to a new string
    /// </summary>
    class Concatenation : IExpression
    {
        /// <summary>
        /// First expression to concatenate
        /// </summary>
        private IExpression mFirst;

        /// <summary>
        /// Second expression to concatenate
        /// </summary>
        private IExpression mSecond;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aFirst">First expression to concatenate</param>
        /// <param name="aSecond">Second expression to concatenate</param>
        public Concatenation(IExpression aFirst, IExpression aSecond)
        {
            mFirst = aFirst;
            mSecond = aSecond;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the first and second expression and return concatenated string
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // Both operands pass through the implicit conversion from Result to string before
            // being joined.
            string lFirst = mFirst.Resolve();
            string lSecond = mSecond.Resolve();
            return new StringResult(lFirst + lSecond);
        }


        /// <summary>
        /// Resolve the first and second expression and return concatenated string pattern
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // Pattern form joins the two pattern strings, so any-literal markers and escapes are
            // carried through.
            string lFirst = mFirst.ResolvePattern();
            string lSecond = mSecond.ResolvePattern();
            return new StringResult(lFirst + lSecond);
        }
    }
}
