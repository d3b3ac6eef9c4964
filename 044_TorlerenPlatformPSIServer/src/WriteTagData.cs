/*
 * Describes one write to a tag element: the value, optional indices, attributes, the session
 * passed in and the update mode, on top of the tag and element names from TagElementData.
 */
using System.Collections.Generic;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Server
{
    public class WriteTagData : TagElementData
    {
        public WriteTagData(string tagName, string elementName, IPSIValue value, int[] indices,  IList<PSIAttribute> attributes, ISession session, ValueUpdateMode updateMode)
            : base(tagName, elementName)
        {
            _value = value;
            // The indices array is stored by reference, so any changes the caller makes to it
            // afterwards are seen here.
            _indices = indices;
            _attributes = attributes;
            _session = session;
            _updateMode = updateMode;
        }

        public WriteTagData()
        {
        }

        public IPSIValue Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// RawValue is not set by either constructor and stays null until it is assigned, while
        /// Value can also be replaced after construction.
        /// </summary>
        public IPSIValue RawValue
        {
            get { return _rawValue; }
            set { _rawValue = value; }
        }

        public int[] Indices
        {
            get { return _indices; }
        }

        public IList<PSIAttribute> Attributes
        {
            get { return _attributes; }
        }

        public ISession Session
        {
            get { return _session; }
        }

        public ValueUpdateMode UpdateMode
        {
            get { return _updateMode; }
        }

        private IPSIValue _value;
        private IPSIValue _rawValue;
        private int[] _indices;
        private IList<PSIAttribute> _attributes;
        private ISession _session;
        private ValueUpdateMode _updateMode;
    }
}
