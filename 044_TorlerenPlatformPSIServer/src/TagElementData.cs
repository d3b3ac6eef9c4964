
/*
 * Names a tag and one of its elements, and carries the resolved Tag and ITagElement, which start
 * null and are filled in through their setters; ReadTagData and WriteTagData build on it.
 */
namespace Torleren.Platform.PSI.Server
{
    public class TagElementData
    {
        public TagElementData(string tagName, string elementName)
        {
            _tagName = tagName;
            _elementName = elementName;
        }

        /// <summary>
        /// Leaves both names null as well; only TagName can be set afterwards, because ElementName
        /// has no setter.
        /// </summary>
        public TagElementData()
        {
        }

        public string TagName
        {
            get { return _tagName; }
            set { _tagName = value; }
        }

        public string ElementName
        {
            get { return _elementName; }
        }

        public Tag Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public ITagElement TagElement
        {
            get { return _tagElement; }
            set { _tagElement = value; }
        }

        private string _tagName;
        private string _elementName;
        private Tag _tag;
        private ITagElement _tagElement;
    }
}
