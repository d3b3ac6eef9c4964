using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
	/// The interface for Scheduling
	/// </summary>
    /// <typeparam name="T"> Key can be int or string</typeparam>
    public interface ISynchronisable<T>
    {
	    /// <summary>
	    /// Retrieves the key for the object.
	    /// </summary>
        T GetKey();

        /// <summary>
        /// Sets the Key
        /// </summary>
        void SetKey(T value);

        /// <summary>
        /// Gets the modified time.
        /// </summary>
        /// <returns> Timestamp</returns>
        Timestamp GetModifiedTime();

        /// <summary>
        /// Sets the modified time to the given value. 
        /// </summary>
        /// <param name="value">Timestamp</param>
        void SetModifiedTime(Timestamp value);

    }
}
