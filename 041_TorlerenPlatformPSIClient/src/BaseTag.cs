using System;
using System.Collections.Generic;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Class that represents the logical implementation of any tag that is part of a PSI client.  
    /// </summary>
    public abstract class BaseTag : ITag
    {
        /// <summary>
        /// Used to perform an exists (resolve) of the tag.
        /// </summary>
        public abstract void Resolve();

        /// <summary>
        /// Used to revert the resolved state of the tag.
        /// </summary>
        public abstract void Unresolve();

        /// <summary>
        /// Adds a subscription to the tag.
        /// </summary>
        /// <param name="subscription">The subscription to be added.</param>
        public abstract void AddSubscription(ISubscription subscription);

        /// <summary>
        /// Removes a subscription to the tag.
        /// </summary>
        /// <param name="subscription">The subscription to be removed.</param>
        public abstract void RemoveSubscription(ISubscription subscription);

        /// <summary>
        /// The reference used to identify the tag.
        /// </summary>
        private readonly TagReference _reference;

        /// <summary>
        /// The data type of the tag.
        /// </summary>
        protected TypeDescriptor _type;

        /// <summary>
        /// The list of property cache from previous calls to the device.
        /// </summary>
        protected IList<PropertyId> _propertyIds;

        /// <summary>
        /// Initializes a new instance of the BaseTag class.
        /// </summary>
        /// <param name="reference">The reference of the tag.</param>
        public BaseTag(TagReference reference)
        {
            // The reference is readonly and identifies the tag for its whole life.
            _reference = reference;
        }
        
        /// <summary>
        /// See <see crefd="ITag" />
        /// </summary>
        public bool ContainsProperties(IList<PropertyId> propertyIds)
        {
            // A null request asks for no particular properties, so it always counts as contained.
            if (propertyIds == null)
            {
                return true;
            }

            // With nothing cached, any non-null request fails, even an empty one. Once a cache
            // exists, an empty request returns true.
            if (_propertyIds == null)
            {
                return false;
            }

            // Every requested id must be in the cache; extra cached ids do not matter.
            foreach (PropertyId propertyId in propertyIds)
            {
                if (!_propertyIds.Contains(propertyId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// See <see cref="ITag" />.
        /// </summary>
        public TagReference Reference 
        { 
            get { return _reference; } 
        }

        /// <summary>
        /// See <see cref="ITag" />.
        /// </summary>
        public IList<PropertyId> PropertyIds
        {
            // This exposes the cache list itself, which stays null until a derived class fills it.
            get { return _propertyIds; }
        }

        /// <summary>
        /// See <see cref="ITag" />.
        /// </summary>
        public TypeDescriptor DataType
        {
            get { return _type; }
        }
    }
}
