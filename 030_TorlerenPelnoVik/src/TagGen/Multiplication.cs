using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Multiplication expression
    /// </summary>
    class Multiplication : IExpression
    {
        /// <summary>
        /// First number operand
        /// </summary>
        private IExpression mFirst;

        /// <summary>
        /// Second number operand
        /// </summary>
        private IExpression mSecond;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aFirst">First number operand</param>
        /// <param name="aSecond">Second number operand</param>
        public Multiplication(IExpression aFirst, IExpression aSecond)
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
        /// Resolve the expression and do multiplication
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // Operands are converted to float; a large product can overflow to infinity with no
            // exception.
            float lFirst = mFirst.Resolve();
            float lSecond = mSecond.Resolve();
            return new NumberResult(lFirst * lSecond);
        }

        /// <summary>
        /// Resolve the pattern form of the expression
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // An arithmetic result cannot be known at pattern time, so it matches any literal.
            return Result.AnyLiteralPattern;
        }
    }
}
