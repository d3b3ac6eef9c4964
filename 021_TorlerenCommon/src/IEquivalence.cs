namespace Torleren.Common
{
    /// <summary>
    /// Interface defining implementations for determining whether a specified object value is deemed to be equivalent
    /// to the current object.
    /// </summary>
    public interface IEquivalence
    {
        /// <summary>
        /// Determines whether the specified object is deemed to be equivalent to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True if the specified object is deemed to be equivalent to the current object, otherwise false.</returns>
        bool Equivalent(object obj);
    }

}
