using System;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Names a tag, optionally within a cluster. The cluster name is empty when none is given.
    /// Two references are equal when cluster and tag names match without regard to case, so a
    /// reference can key a dictionary of tags.
    /// </summary>
    [Serializable]
    public sealed class TagReference : IEquatable<TagReference>
    {
        private readonly string _clusterName;
        private readonly string _tagName;

        public TagReference(string tagName)
            : this(string.Empty, tagName)
        {
        }

        public TagReference(string clusterName, string tagName)
        {
            if (tagName == null)
            {
                throw new ArgumentNullException("tagName");
            }
            _clusterName = clusterName ?? string.Empty;
            _tagName = tagName;
        }

        public string ClusterName
        {
            get { return _clusterName; }
        }

        public bool HasClusterName
        {
            get { return _clusterName.Length != 0; }
        }

        public string TagName
        {
            get { return _tagName; }
        }

        public bool Equals(TagReference other)
        {
            return !ReferenceEquals(other, null)
                && string.Equals(_clusterName, other._clusterName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(_tagName, other._tagName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TagReference);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(_clusterName)
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(_tagName);
        }

        /// <summary>
        /// "Cluster.Tag", or the tag name alone when no cluster is given.
        /// </summary>
        public override string ToString()
        {
            return HasClusterName ? _clusterName + "." + _tagName : _tagName;
        }
    }

    /// <summary>
    /// One element (such as the value, the override or the control mode) of a tag.
    /// </summary>
    [Serializable]
    public sealed class TagElementReference
    {
        private readonly TagReference _tagReference;
        private readonly string _tagElementName;

        public TagElementReference(TagReference tagReference, string tagElementName)
        {
            _tagReference = tagReference;
            _tagElementName = tagElementName;
        }

        public TagReference TagReference
        {
            get { return _tagReference; }
        }

        public string TagElementName
        {
            get { return _tagElementName; }
        }

        public override string ToString()
        {
            return _tagReference + "." + _tagElementName;
        }
    }

    /// <summary>
    /// The cluster a connector belongs to; the old connector declares it but never sets it.
    /// </summary>
    [Serializable]
    public sealed class ClusterReference
    {
    }
}
