using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Do division for two expression
    /// </summary>
    class Division : IExpression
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
        public Division(IExpression aFirst, IExpression aSecond)
        {
            mFirst = aFirst;
            mSecond = aSecond;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the expression and do division
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            float lFirst = mFirst.Resolve();
            float lSecond = mSecond.Resolve();
            // Float division by zero would give infinity or NaN in silence, so it is reported as
            // an input error here.
            if (0 == lSecond)
            {
                throw new InformationException(Localised.ErrorZeroDivision);
            }
            return new NumberResult(lFirst / lSecond);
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
