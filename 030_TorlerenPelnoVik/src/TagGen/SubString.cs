using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// substring expression, resolve a string and get the substring of the result
    /// </summary>
    class SubString : IExpression
    {
        /// <summary>
        /// Expression return the string to get the substring from
        /// </summary>
        private IExpression mSourceString;

        /// <summary>
        /// Expression return the start position of the substring, index start from 0
        /// </summary>
        private IExpression mStartPosition;

        /// <summary>
        /// Expression return the length of the substring
        /// </summary>
        private IExpression mLength;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="aSourceString">Expression return the string to get the substring from</param>
        /// <param name="aStartPosition">Expression return the start position of the substring, index start from 0</param>
        /// <param name="aLength">Expression return the length of the substring</param>
        public SubString(IExpression aSourceString, IExpression aStartPosition, IExpression aLength)
        {
            mSourceString = aSourceString;
            mStartPosition = aStartPosition;
            mLength = aLength;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the expression and do the substring
        /// </summary>
        /// <returns>substring result or empty string if they are not valid position or length</returns>
        public Result Resolve()
        {
            string lSourceString = mSourceString.Resolve();
            // Numbers are truncated toward zero, so 2.9 becomes 2.
            int lStartPostion = (int)(float)mStartPosition.Resolve();
            int lLength = (int)(float)mLength.Resolve();
            // A start equal to the length passes the check and yields an empty string; a negative
            // start or a length of zero or less yields null.
            if (lStartPostion < 0 || lSourceString.Length < lStartPostion || lLength <= 0)
            {
                return Result.NullResult;
            }
            string lSubString;
            // When start plus length reaches the end, the rest of the string is taken instead of
            // going out of range: "abcdef", start 4, length 5 gives "ef".
            if (lStartPostion + lLength < lSourceString.Length)
            {
                lSubString = lSourceString.Substring(lStartPostion, lLength);
            }
            else
            {
                lSubString = lSourceString.Substring(lStartPostion);
            }
            return new StringResult(lSubString);
        }

        /// <summary>
        /// Resolve in pattern form
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            string lSourceString = mSourceString.ResolvePattern();
            string lStartPosition = mStartPosition.ResolvePattern();
            string lLength = mLength.ResolvePattern();
            string aAnyLiteral = (string)Result.AnyLiteralPattern;
            // If any part is unknown at pattern time the substring cannot be computed, so it
            // stands for any literal.
            if (lSourceString.Contains(aAnyLiteral) || lStartPosition.Contains(aAnyLiteral) || lLength.Contains(aAnyLiteral))
            {
                return Result.AnyLiteralPattern;
            }
            return Resolve();
        }
    }
}
