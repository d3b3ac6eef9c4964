using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Substract for two numbers
    /// </summary>
    class Substraction : IExpression
    {
        /// <summary>
        /// First number operand
        /// </summary>
        private IExpression mFirst;

        /// <summary>
        /// Second number operand
        /// </summary>
        private IExpression mSecond;

        public Substraction(IExpression aFirst, IExpression aSecond)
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
        /// Resolve the expression and do substract
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // Operands are converted to float, so the difference carries single precision.
            float lFirst = mFirst.Resolve();
            float lSecond = mSecond.Resolve();
            return new NumberResult(lFirst - lSecond);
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
