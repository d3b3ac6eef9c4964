using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Addition expression
    /// </summary>
    class Addition : IExpression
    {
        /// <summary>
        /// First number to add
        /// </summary>
        private IExpression mFirst;

        /// <summary>
        /// Second number to add
        /// </summary>
        private IExpression mSecond;

        public Addition(IExpression aFirst, IExpression aSecond)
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
        /// Resolve the first, second expression and do the addition
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // Operands are converted to float, so the sum carries single precision: 0.1 + 0.2
            // gives about 0.3 within float rounding.
            float lFirst = mFirst.Resolve();
            float lSecond = mSecond.Resolve();
            return new NumberResult(lFirst + lSecond);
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
