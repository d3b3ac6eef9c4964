namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A row of the connector's tag table: the reference a client asked for, the hash handed to
    /// clients for it, the datasource that holds it and the tag object, which stays null until
    /// the tag resolves.
    /// </summary>
    public class TagEntry
    {
        private readonly TagReference _tagReference;
        private readonly long _tagHash;
        private readonly IDatasource _datasource;

        public TagEntry(TagReference tagReference, long tagHash, IDatasource datasource, ITag tagObject)
        {
            _tagReference = tagReference;
            _tagHash = tagHash;
            _datasource = datasource;
            TagObject = tagObject;
        }

        public TagReference TagReference
        {
            get { return _tagReference; }
        }

        public long TagHash
        {
            get { return _tagHash; }
        }

        public IDatasource Datasource
        {
            get { return _datasource; }
        }

        public ITag TagObject { get; set; }
    }

    /// <summary>
    /// Hands out tag hashes, unique for the life of the process.
    /// </summary>
    public static class TagHashGenerator
    {
        private static long _lastHash;

        public static long GetNextHash()
        {
            return System.Threading.Interlocked.Increment(ref _lastHash);
        }
    }
}
