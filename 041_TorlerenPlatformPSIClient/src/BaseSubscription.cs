using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Class that represents the base implementation of a tag element subscription.
    /// </summary>
    public abstract class BaseSubscription : ISubscription
    {
        /// <summary>
        /// Mask used to indicate that the tag value and quality are in an
        /// initial state.
        /// </summary>
        protected static readonly Quality VQ_INITIAL_VALUE_QUALITY = new Quality(QualityGeneral.Bad, Quality.BadSubstatusInitialValue);

        /// <summary>
        /// Mask used to indicate that the tag value and quality are in a non
        /// specific value.
        /// </summary>
        protected static readonly Quality VQ_UNCERTAIN_LASTKNOWN_QUALITY = new Quality(QualityGeneral.Uncertain, Quality.UncertainSubstatusLastUsableValue, QualityLimit.NotLimited);

        /// <summary>
        /// Mask used to indicate that the tag value and quality are in a Could
        /// Not Connect state.
        /// </summary>
        protected static readonly Quality VQ_BAD_LASTKNOWN_QUALITY = new Quality(QualityGeneral.Bad, Quality.BadSubstatusLastUsableValue, QualityLimit.NotLimited);

        /// <summary>
        /// Mask used to indicate that the tag value and quality are in a
        /// Non Specific state.
        /// </summary>
        protected static readonly Quality VQ_BAD_NONSPECIFIC_QUALITY = new Quality(QualityGeneral.Bad, Quality.BadSubstatusNonspecific, QualityLimit.NotLimited);

        /// <summary>
        /// The initial tag value to be used.
        /// </summary>
        protected static readonly TagValue INITIAL_TAG_VALUE = new TagValue(null, VQ_INITIAL_VALUE_QUALITY, 0);

        /// <summary>
        /// List of attributes requested at the time of the subscriptions.
        /// </summary>
        private List<PSIAttribute> _attributes;

        /// <summary>
        /// The current tag value of the subscription.
        /// </summary>
        private TagValue _value;

        /// <summary>
        /// The scaling mode of this subscription.
        /// </summary>
        private ScalingMode _scalingMode;

        /// <summary>
        /// The fully qualified element reference of the subscription item.
        /// </summary>
        private TagElementReference _tagElementReference;

        /// <summary>
        /// See <see cref="ISubscription" />.
        /// </summary>
        public abstract ITag Tag { get; }

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public ScalingMode ScalingMode
        {
            get { return _scalingMode; }
        }

        /// <summary>
        /// Initializes a new instance of the BaseSubscription class.
        /// </summary>
        /// <param name="tagReference">The tag reference of the subscription item.</param>
        /// <param name="tagElementName">The tag element name of the subscription item.</param>
        /// <param name="attributes">A list of attributes for the subscription.</param>
        public BaseSubscription(TagReference tagReference, string tagElementName, IList<PSIAttribute> attributes)
        {
            // The element reference joins the tag reference and the element name once and is fixed
            // from here on.
            _tagElementReference = new TagElementReference(tagReference, tagElementName);
            
            // The attributes are copied into a list this object owns, so later changes to the
            // caller's list do not reach the subscription. A null argument leaves the list empty.
            _attributes = new List<PSIAttribute>(); 
            if (attributes != null)
            {
                _attributes.AddRange(attributes);
            }

            // Every subscription starts from the shared initial value: a null payload with Bad
            // quality and the initial-value substatus, until a real update replaces it.
            _value = INITIAL_TAG_VALUE;

            // This reads the caller's argument, not the copy, so it may be passed null.
            _scalingMode = PSIAttribute.GetScalingMode(attributes);
        }

        /// <summary>
        /// Initializes a new instance of the BaseSubscription class.
        /// </summary>
        /// <param name="value">The initial tag value used for the subscription.</param>
        public BaseSubscription(TagValue value)
        {
            // Only the value and an empty attribute list are set here. The element reference and
            // scaling mode keep their field defaults: null for references and the enum's zero value.
            _attributes = new List<PSIAttribute>();
            _value = value;
        }

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public bool AttributesMatch(IList<PSIAttribute> attributes)
        {
            // A null request matches only a subscription that holds no attributes.
            if (attributes == null)
            {
                return _attributes.Count == 0;
            }
            
            // Matching needs equal counts plus membership through the attributes' own equality, so
            // order does not matter. For example, [A, B] matches [B, A].
            if (attributes.Count != _attributes.Count)
            {
                return false;
            }
            
            foreach (PSIAttribute value in _attributes)
            {
                if (!attributes.Contains(value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public TagElementReference TagElemRef 
        { 
            get { return _tagElementReference; } 
        }

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public IList<PSIAttribute> Attributes
        {
            // This returns the internal list itself, not a copy.
            get { return _attributes; }
        }

        /// <summary>
        /// See <see crefd="ISubscription" />.
        /// </summary>
        public TagValue Value
        {
            get { return _value; }
            // Setting Value does not raise ValueChanged; derived classes call OnValueChanged when
            // they want listeners told.
            protected set { _value = value; }
        }

        /// <summary>
        /// Notifies listeners that the subscription value changed.
        /// </summary>
        /// <param name="subscription">The subscription whose value changed.</param>
        protected virtual void OnValueChanged(ISubscription subscription)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null invocation.
            ValueChangedEventHandler valueChanged = ValueChanged;
            if (valueChanged != null)
            {
                valueChanged(subscription);
            }
        }

    }
}
