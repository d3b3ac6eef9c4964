using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    using System;

    /// <summary>
    /// Represent a reference to &lt;array> element
    /// </summary>
    class ArrayReference : IExpression
    {
        /// <summary>
        /// Array to lookup from
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Lookup mode, by key or patter of key
        /// </summary>
        private LookupMode mLookupMode;

        /// <summary>
        /// Expression return the name of the element in the array
        /// </summary>
        private IExpression mLocator;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="anArray">Array to lookup from</param>
        /// <param name="aLookupMode">Lookup mode</param>
        /// <param name="aLocator">Expressions to return the name of the element in teh array to lookup</param>
        public ArrayReference(ArraySection anArray, LookupMode aLookupMode, IExpression aLocator)
        {
            mArraySection = anArray;
            mLookupMode = aLookupMode;
            mLocator = aLocator;
        }

        /// <summary>
        /// Name of the element in the array, same as the name of the locator
        /// </summary>
        public string Name
        {
            // The name is the locator's resolved value, so it is evaluated again on each call.
            get { return mLocator.Resolve(); }
        }

        /// <summary>
        /// Resolve it with value lookup
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            string lLocator = mLocator.Resolve();
            IContent lValue;
            switch (mLookupMode)
            {
                case LookupMode.ByKey:
                    lValue = mArraySection.LookupByKey(lLocator);
                    break;
                case LookupMode.ByKeyPattern:
                    lValue = mArraySection.LookupByKeyPattern(lLocator);
                    break;
                // An unknown lookup mode yields the value of empty content rather than an error.
                default:
                    lValue = Content.Empty;
                    break;
            }
            return lValue.CurrentValue;
        }

        /// <summary>
        /// Resolve with pattern lookup
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // The looked-up value cannot be known at pattern time, so it matches any literal.
            return Result.AnyLiteralPattern;
        }
    }
}
