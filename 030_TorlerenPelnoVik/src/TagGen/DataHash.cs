using System;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Hash expression
    /// </summary>
    class DataHash: IExpression
    {
        /// <summary>
        /// content of the source
        /// </summary>
        private IContent mContent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aContent"></param>
        public DataHash(IContent aContent)
        {
            mContent = aContent;
        }

        /// <summary>
        /// Name of element
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the has value
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // This returns the hash held by the content, which is the same in value and pattern
            // form.
            return mContent.CurrentHash;
        }

        /// <summary>
        /// Resolve the hash value pattern
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return mContent.CurrentHash;
        }
    }
}
