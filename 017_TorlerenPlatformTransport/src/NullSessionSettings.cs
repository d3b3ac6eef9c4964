/*
 * Exposes one shared, empty NullSessionSettings instance through Default.
 */
namespace Torleren.Platform.Transport
{
    internal sealed class NullSessionSettings
    {
        public static NullSessionSettings Default
        {
            get { return _defaultInstance; }
        }

        private static NullSessionSettings _defaultInstance = new NullSessionSettings();
    }
}
