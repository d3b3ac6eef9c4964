using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Or operator
    /// </summary>
    class Or : IExpression
    {
        /// <summary>
        /// First boolean operand
        /// </summary>
        private IExpression mFirst;

        /// <summary>
        /// Second number operand
        /// </summary>
        private IExpression mSecond;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aFirst">First boolean operand</param>
        /// <param name="aSecond">Second boolean operand</param>
        public Or(IExpression aFirst, IExpression aSecond)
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
        /// Resolve the expression and do |
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            bool lFirst = mFirst.Resolve();
            bool lSecond = mSecond.Resolve();
            // The non-short-circuit | means both operands are always resolved, so their side
            // effects always run.
            return new BoolResult(lFirst | lSecond);
        }

        /// <summary>
        /// Resolve the pattern form of the expression
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // A logical result cannot be known at pattern time, so it matches any literal.
            return Result.AnyLiteralPattern;
        }
    }
}
