/*
 * Expression that resolves to Result.NullResult in value form, and reading its Name throws.
 */
using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Expression always resolve to null.
    /// </summary>
    class NullExpression : IExpression
    {
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public Result Resolve()
        {
            return Result.NullResult;
        }


        /// <summary>
        /// The pattern form also yields NullResult, not AnyLiteralPattern as most other expressions
        /// return.
        /// </summary>
        public Result ResolvePattern()
        {
            return Result.NullResult;
        }

    }
}
