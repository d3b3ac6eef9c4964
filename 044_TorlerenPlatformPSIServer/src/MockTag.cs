namespace Torleren.Platform.PSI.Server
{
    using System.Collections.Generic;

    /// <summary>
    /// A mock 'static' tag, where props and values are fixed
    /// </summary>
    public class MockTag : Tag
    {
        /// <summary>
        /// Provides a mock 'static' tag, with optional list of "current value" attribute values (e.g. engineering units)
        /// </summary>
        /// <param name="name">tag name</param>
        /// <param name="dataSource">the psi data source</param>
        /// <param name="type">tag type</param>
        /// <param name="props">tag attributes/properties</param>
        /// <param name="valueScaler">IValueScalre to scalre raw-eng nad eng-raw values indicated in props</param>
        public MockTag(string name, DataSource dataSource, string type, IEnumerable<TagProperty> props, IValueScaler valueScaler)
            : base(name, dataSource, valueScaler)
        {
            // The TryParse result is ignored, so an unparseable type string leaves _datatype as
            // whatever TryParse writes on failure.
            TypeDescriptor.TryParse(type, out _datatype);
            // Dictionary.Add throws on a duplicate property id, so props must not repeat an id.
            foreach (var t in props)
                _prop.Add(t.Id, t);
            // Initialize runs only after the type and properties are set, so it sees the complete
            // tag.
            base.Initialize();
        }

        public override IList<PropertyId> Properties
        {
            // A new list is returned each time, so callers can change it without touching the
            // tag's properties.
            get { return new List<PropertyId>(_prop.Keys); }
        }

        public override TagProperty GetProperty(PropertyId id)
        {
            // The indexer throws KeyNotFoundException for an id that was not supplied at
            // construction.
            return _prop[id];
        }

        private Dictionary<PropertyId, TagProperty> _prop = new Dictionary<PropertyId, TagProperty>();
    }
}
