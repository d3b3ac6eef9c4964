namespace Torleren.Common
{
    using System;
    
    /// <summary>
    /// Contains extension test for the string type 
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Performs a comparison between two strings
        /// </summary>
        /// <param name="original">The instance.</param>
        /// <param name="value">The value to compare to the original</param>
        /// <param name="comparisionType">Type of the comparision.</param>
        /// <returns>If the original contains a value.  True, otherwise False.</returns>
        public static bool Contains(this string original, string value, StringComparison comparisionType)
        {
            // Throws on a null original or a null value. An empty value always matches, since
            // IndexOf returns 0 for it.
            return original.IndexOf(value, comparisionType) >= 0;
        }
    }
}
