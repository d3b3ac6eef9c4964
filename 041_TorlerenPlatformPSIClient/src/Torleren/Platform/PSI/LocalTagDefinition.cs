using System.Collections.Generic;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A LocalTagDefinition structure defines the purely static aspects of a PSI tag such as
    /// tag name, tag type (format), and tag properties.  
    /// These are used to pass in definitions of tags to a local instrumentation client.
    /// Note that there are no dynamic aspects; e.g. timestamp, status or value, which the
    /// local instrumentation client will maintain internally.
    /// </summary>
    public struct LocalTagDefinition
    {
        #region Private Members

        /// <summary>
        /// Since this is a struct, copies share the same properties list. LocalTag's constructor
        /// appends default range and scaling entries to the list it is given.
        /// </summary>
        private TagReference _tagReference;
        private TypeDescriptor _type;
        private IList<TagProperty> _properties;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tagReference">The tag reference for the tag.</param>
        /// <param name="type">The type descriptor for the tag.</param>
        /// <param name="properties">The properties for the tag.</param>
        public LocalTagDefinition(TagReference tagReference, TypeDescriptor type, IList<TagProperty> properties)
        {
            // default(LocalTagDefinition) leaves all three members null.
            _tagReference = tagReference;
            _type = type;
            _properties = properties;
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Returns or sets the tag reference for the tag
        /// </summary>
        public TagReference TagReference
        {
            get { return _tagReference; }
            set { _tagReference = value; }
        }

        /// <summary>
        /// Returns or sets the type descriptor for the tag
        /// </summary>
        public TypeDescriptor DataType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Returns or sets the properties for the tag
        /// </summary>
        public IList<TagProperty> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }
        #endregion
    }
}
