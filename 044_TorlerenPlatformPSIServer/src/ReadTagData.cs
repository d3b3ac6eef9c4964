/*
 * Adds a list of attributes to the tag and element names held by TagElementData; the list
 * reference is stored as given and has no setter.
 */
using System.Collections.Generic;

namespace Torleren.Platform.PSI.Server
{

    public class ReadTagData : TagElementData
    {
        public ReadTagData(string tagName, string elementName, IList<PSIAttribute> attributes)
            : base(tagName, elementName)
        {
            _attributes = attributes;
        }

        public IList<PSIAttribute> Attributes
        {
            get { return _attributes; }
        }

        private IList<PSIAttribute> _attributes;
    }
}
