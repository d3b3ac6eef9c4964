using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Negation operator
    /// </summary>
    class Not : IExpression
    {
        /// <summary>
        /// Expression to apply operation to
        /// </summary>
        private IExpression mExpression;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anExpression"></param>
        public Not(IExpression anExpression)
        {
            mExpression = anExpression;
        }

        /// <summary>
        /// Name fo the element (not valid)
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the expression and apply !
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // The operand is converted to bool through the implicit conversion on Result.
            bool lBool = mExpression.Resolve();
            return new BoolResult(!lBool);
        }

        /// <summary>
        /// Verify implementation for negation operator
        /// </summary>
        /// <returns>resolved pattern</returns>
        public Result ResolvePattern()
        {
            // A logical result cannot be known at pattern time, so it matches any literal.
            return Result.AnyLiteralPattern;
        }
    }
}
