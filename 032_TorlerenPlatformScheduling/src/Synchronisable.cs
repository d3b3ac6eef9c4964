/*
 * Pairs a key of any type with a modified timestamp and exposes both through get and set methods
 * for ISynchronisable<T>. The parameterless constructor leaves both at their type defaults until
 * the setters assign them.
 */
namespace Torleren.Platform.Scheduling
{
    internal class Synchronisable<T> : ISynchronisable<T>
    {
        private T _key;
        private PSI.Timestamp _modifiedTime;

        public Synchronisable(T key, PSI.Timestamp modifiedTime)
        {
            _key = key;
            _modifiedTime = modifiedTime;
        }

        public Synchronisable()
        {
        }

        public T GetKey()
        {
            return _key;
        }

        public void SetKey(T value)
        {
            _key = value;
        }

        public PSI.Timestamp GetModifiedTime()
        {
            return _modifiedTime;
        }

        public void SetModifiedTime(PSI.Timestamp value)
        {
            _modifiedTime = value;
        }
    }
}
