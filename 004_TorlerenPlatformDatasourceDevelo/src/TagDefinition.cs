using Torleren.Platform.PSI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Internal <see cref="Tag"/> configuration provided by a <see cref="ITagDefinitionResolver"/> implementation
    /// </summary>
    public class TagDefinition
    {
        /// <summary>
        /// Reference and type are left null by the parameterless constructor; nothing here checks
        /// them.
        /// </summary>
        protected TagReference reference;
        protected TypeDescriptor type;

        /// <summary>
        /// Keyed by property id, so each id appears at most once and keys enumerate in sorted
        /// order.
        /// </summary>
        SortedList<PropertyId, TagProperty> properties;

        /// <summary>
        /// Defines an explicit Tag configuration
        /// </summary>
        /// <param name="reference">The fully-qualified name of the Tag including namespace and context</param>
        /// <param name="type">Tag <see cref="TypeDescriptor"/> that is the most derived member of the Tag type hierarchy</param>
        public TagDefinition(TagReference reference, TypeDescriptor type, List<TagProperty> properties)
        {
            this.reference = reference;
            this.type = type;

            // Each property is copied into a new TagProperty so later edits to the caller's
            // objects don't reach this definition. The value itself is not cloned.
            this.properties = new SortedList<PropertyId, TagProperty>();
            if (properties != null)
            {
                foreach (TagProperty prop in properties)
                {
                    TagProperty newTagProp = new TagProperty();

                    newTagProp.Id = prop.Id;
                    newTagProp.Value = prop.Value;

                    // The indexer overwrites, so a duplicate id in the input keeps the last one
                    // instead of throwing.
                    this.properties[newTagProp.Id] = newTagProp; 
                }
            }
        }

        /// <summary>
        /// Defines an Tag configuration derived from the supplied definition
        /// </summary>
        /// <param name="definition">Base the Tag Definition on the supplied definition</param>
        public TagDefinition(TagDefinition definition)
        {
            this.reference = definition.Reference;
            this.type = definition.Type;

            this.properties = new SortedList<PropertyId, TagProperty>();

            // Reads the other definition's private list directly. Its ids are already unique, so
            // copying one by one keeps the same set.
            foreach (TagProperty prop in definition.properties.Values)
            {
                TagProperty newTagProp = new TagProperty();
                newTagProp.Id = prop.Id;
                newTagProp.Value = prop.Value;

                this.properties[newTagProp.Id] = newTagProp; 
            }
        }
        /// <summary>
        /// Defines an empty Tag configuration
        /// </summary>
        public TagDefinition()
        {
            this.properties = new SortedList<PropertyId, TagProperty>();
        }


        /// <summary>
        /// The fully-qualified name of the Tag including namespace and context
        /// </summary>
        public TagReference Reference
        {
            get
            {
                return this.reference;
            }
        }

        /// <summary>
        /// <see cref="TypeDescriptor"/> that is the most derived member of the Tag type hierarchy
        /// </summary>
        public TypeDescriptor Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// List of Tag Properties handled by this definition
        /// </summary>
        public List<PropertyId> Properties
        {
            get
            {
                // Returns a snapshot of the keys, so callers can't add or remove properties
                // through this list.
                return new List<PropertyId>(this.properties.Keys);
            }
        }

        public List<TagProperty> ReadProperties(IList<PropertyId> ids)
        {
            List<TagProperty> results = new List<TagProperty>();

            // Ids that aren't defined are skipped silently. The result can be shorter than the
            // request, or empty, and keeps the request's order.
            foreach (PropertyId id in ids)
            {
                if (this.properties.ContainsKey(id))
                {
                    TagProperty newTagProp = new TagProperty();

                    newTagProp.Id = properties[id].Id;
                    newTagProp.Value = properties[id].Value;
                    results.Add(newTagProp);
                }
            }
            return results;
        }

        public TagProperty ReadProperty(PropertyId propertyId)
        {
            TagProperty tagProp = new TagProperty();
            tagProp.Id = propertyId;
            // Throws KeyNotFoundException when the id isn't defined; ReadProperties skips missing
            // ids instead.
            tagProp.Value = properties[propertyId].Value;

            return tagProp;
        }

        public void AddProperty(TagProperty property)
        {
            TagProperty tagProp = new TagProperty();

            tagProp.Id = property.Id;
            tagProp.Value = property.Value;

            // Replaces any existing property with the same id, so adding twice keeps the latest
            // value.
            this.properties[property.Id] = tagProp; 
        }
    }

}
