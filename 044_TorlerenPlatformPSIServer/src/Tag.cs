using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Base for concrete tags. Subclasses supply the property list and property lookup and can
    /// replace ValueScaler, GetElement, Initialize, IsMemoryMode, MarkForRemoval, Cleanup and
    /// CreateSubscription. Every element field starts null and is filled by its property getter,
    /// which also registers it in _existingTagElements and seeds its first value.
    /// </summary>
    abstract public class Tag : ITag
    {
        /// <summary>
        /// Guards Initialize so the default proxy and Field are created and linked once; subclasses
        /// can read or reset it through the protected Initialized property.
        /// </summary>
        bool _initialized = false;
        string _name;
        /// <summary>
        /// Not assigned in this class; DefaultValue and the default, Field, Valid and Override
        /// elements read it when they are created, so it has to hold the tag's type before any of
        /// them is first touched.
        /// </summary>
        protected TypeDescriptor _datatype;
        /// <summary>
        /// Scaler given to the constructor; DefaultValue, device updates and local writes use it
        /// for the default value and for range checks, separately from the ValueScaler property
        /// that new elements receive.
        /// </summary>
        protected IValueScaler _valueScaler;

        /// <summary>
        /// Owner of the tag; supplies memory mode, peer synchronisation state, the task queue,
        /// value-change notification and forwarding of client writes to peers.
        /// </summary>
        DataSource _dataSource;
        TagElement _controlModeTagElement;
        /// <summary>
        /// The element with the empty name; it stands in for whichever element it references (Field
        /// or Override) and is kept current through PhysicalElementUpdated.
        /// </summary>
        TagElementProxy _defaultTagElement;
        TagElement _fieldTagElement;
        TagElement _overrideModeTagElement;
        TagElement _overrideTagElement;
        TagElement _statusTagElement;
        /// <summary>
        /// Receives the field value only when its quality passes QualityAffectsValidElement, so it
        /// keeps the last good reading while Field shows bad or uncertain data.
        /// </summary>
        TagElement _validTagElement;
        //For fast access to all existing TagElements, without
        //the need for the server to create them if they don't exist.
        List<ITagElement> _existingTagElements;
        /// <summary>
        /// Set by MarkForRemoval and not cleared anywhere in this class; it is only reported
        /// through IsMarkedForRemoval.
        /// </summary>
        bool _isMarkedForRemoval = false;

        /// <summary>
        /// SetStatus and DataValid split the status integer into a read part (this mask) and a
        /// write part (the next mask); each read or write operation replaces only its own part and
        /// keeps the other.
        /// </summary>
        const Int32 TagStatusReadMask = 0x01; //For TagStatus bit 0
        const Int32 TagStatusWriteMask = 0x0E; //For TagStatus bits 2-4: Adding, Removing or Replacing states

        /// <summary>
        /// Stores name, owner and scaler only; no element exists until Initialize or a property
        /// getter creates it.
        /// </summary>
        protected Tag(string name, DataSource dataSource, IValueScaler valueScaler)
        {
            _name = name;
            _dataSource = dataSource;
            _existingTagElements = new List<ITagElement>();
            _valueScaler = valueScaler;
        }

        public bool IsMarkedForRemoval
        {
            get
            {
                return _isMarkedForRemoval;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Starting value for Field in memory mode and for Override; it yields a new value on each
        /// call rather than a shared instance when no scaler is set.
        /// </summary>
        public IPSIValue DefaultValue
        {
            get
            {
                // With a scaler from the constructor its default wins, even though new elements
                // receive their scaler from the ValueScaler property instead.
                if (_valueScaler != null)
                {
                    return _valueScaler.DefaultValue;
                }
                else if (_datatype.IsArray)
                {
                    // Array types get a value holding ArraySize entries of ValueType; scalar types
                    // get a single value of ValueType.
                    return IPSIValue.CreatePSIValueArray(_datatype.ValueType, _datatype.ArraySize);
                }
                else
                {
                    return IPSIValue.CreatePSIValue(_datatype.ValueType);
                }
            }
        }

        public TypeDescriptor DataType
        {
            get
            {
                return _datatype;
            }
        }

        abstract public IList<PropertyId> Properties { get; }
        abstract public TagProperty GetProperty(PropertyId id);

        /// <summary>
        /// Scaler handed to each new Field, Valid, Override and default element; this base returns
        /// null, independent of the scaler given to the constructor, so subclasses override it to
        /// give elements scaling.
        /// </summary>
        public virtual IValueScaler ValueScaler
        {
            get { return null; }
        }

        /// <summary>
        /// Int32 flag created on first access with value 0; ControlModeChangedUpdate, peer updates
        /// and writes set it to 1 for under control.
        /// </summary>
        public TagElement ControlModeTagElement
        {
            get
            {
                if (_controlModeTagElement == null)
                {
                    //When DataSourceState is not PeerConnected we will set the status correctly
                    _controlModeTagElement = new TagElement(TagElement.ControlModeName, new TypeDescriptor(TypeCode.Int32, 1), null, this, false, true, true);
                    // Registered in the existing list so HasSubscription, NumSubscriptions and
                    // ExistingTagElements include it without creating anything.
                    _existingTagElements.Add(_controlModeTagElement);
                    // With synchronised peers the flag starts GoodGeneral at the current time;
                    // otherwise it starts UncertainNotReplicated with a zero timestamp, which
                    // NotifyLastPeerSynchronised later lifts to GoodGeneral.
                    bool peerConnected = (DataSource.PeerDataSourcesState == PSI.PeerDataSourceState.Synchronised);
                    TagValue val = new TagValue(new PSIValue<int>(0), peerConnected ? Quality.GoodGeneral : Quality.UncertainNotReplicated, peerConnected ? DateTime.UtcNow.ToFileTime() : 0);
                    _controlModeTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                }
                return _controlModeTagElement;
            }
        }

        public virtual ITagElement DefaultTagElement
        {
            get
            {
                if (_defaultTagElement == null)
                {
                    //Note that while DefaultTagElement is a TagElementProxy, ValidTagElement and OverrideTagElement are not.
                    //This is because ValidTagElement and OverrideTagElement cannot be referenced by any other TagElementProxy;
                    //they can only be referenced by the (single) DefaultTagElement. FieldTagElement *can* be referenced by
                    //TagElementProxies however, so we make that a TagElementProxy type for consistency.
                    _defaultTagElement = new TagElementProxy("", _datatype, this.ValueScaler, this, false, false, false);
                    // Only this getter creates the proxy, whether reached directly or through
                    // GetOrCreateTagElement with the empty name; Initialize links it to Field
                    // right after creating both.
                    _existingTagElements.Add(_defaultTagElement);
                }
                return _defaultTagElement;
            }
        }

        public TagElement FieldTagElement
        {
            get
            {
                if (_fieldTagElement == null)
                {
                    // Carries the tag's data type and the scaler from ValueScaler, like Valid and
                    // Override, so all three hold values of the same shape.
                    _fieldTagElement = new TagElement(TagElement.FieldName, _datatype, this.ValueScaler, this, false, true, true);
                    _existingTagElements.Add(_fieldTagElement);
                    //When in memory mode we set the value so there is always a value to get (even if field takes time to connect)
                    if (IsMemoryMode)
                    {
                        // With synchronised peers the memory value starts GoodGeneral at the
                        // current time; otherwise BadLastKnown with timestamp 0 until a cache
                        // update or NotifySyncAttemptCompleted replaces the quality. Outside
                        // memory mode no value is seeded here.
                        bool peerConnected = (DataSource.PeerDataSourcesState == PSI.PeerDataSourceState.Synchronised);
                        TagValue val = new TagValue(DefaultValue, peerConnected ? Quality.GoodGeneral : Quality.BadLastKnown, peerConnected ? DateTime.UtcNow.ToFileTime() : 0);
                        _fieldTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                    }
                }
                return _fieldTagElement;
            }
        }

        public TagElement OverrideModeTagElement
        {
            get
            {
                if (_overrideModeTagElement == null)
                {
                    //When DataSourceState is not PeerConnected we will set the status correctly
                    _overrideModeTagElement = new TagElement(TagElement.OverrideModeName, new TypeDescriptor(TypeCode.Int32, 1), null, this, false, true, true);
                    _existingTagElements.Add(_overrideModeTagElement);
                    bool peerConnected = (DataSource.PeerDataSourcesState == PSI.PeerDataSourceState.Synchronised);
                    TagValue val = new TagValue(new PSIValue<int>(0), peerConnected ? Quality.GoodGeneral : Quality.UncertainNotReplicated, peerConnected ? DateTime.UtcNow.ToFileTime() : 0);
                    _overrideModeTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                }
                return _overrideModeTagElement;
            }
        }

        public TagElement OverrideTagElement
        {
            get
            {
                if (_overrideTagElement == null)
                {
                    _overrideTagElement = new TagElement(TagElement.OverrideName, _datatype, this.ValueScaler, this, false, true, true);
                    _existingTagElements.Add(_overrideTagElement);
                    // Starts with the default value, BadInvalidData quality and timestamp 0, so it
                    // reads as unusable until a client or peer writes an override or
                    // AlwaysOverride copies device values into it.
                    TagValue val = new TagValue(DefaultValue, Quality.BadInvalidData, 0);
                    _overrideTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                }
                return _overrideTagElement;
            }
        }

        public TagElement StatusTagElement
        {
            get
            {
                if (_statusTagElement == null)
                {
                    // Int32 bit field of read and write progress, starting at 0 with GoodGeneral
                    // quality; SetStatus and ResetStatus act only once this element exists, so
                    // progress bits are tracked only after someone has asked for Status.
                    _statusTagElement = new TagElement(TagElement.StatusName, new TypeDescriptor(TypeCode.Int32, 1), null, this, false, false, false);
                    _existingTagElements.Add(_statusTagElement);
                    TagValue val = new TagValue(new PSIValue<int>(0), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
                    _statusTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                }
                return _statusTagElement;
            }
        }

        public TagElement ValidTagElement
        {
            get
            {
                if (_validTagElement == null)
                {
                    _validTagElement = new TagElement(TagElement.ValidName, _datatype, this.ValueScaler, this, true, true, true);
                    _existingTagElements.Add(_validTagElement);

                    // Reading FieldTagElement here creates Field if absent. A field quality that
                    // is Good with no limit or a Constant limit is copied into Valid with all
                    // three timestamps and tag status forced to ReadingOrReady; otherwise Valid
                    // starts with a null value and BadGeneral quality.
                    if (QualityAffectsValidElement(FieldTagElement.Value.Quality))
                    {
                        Quality quality = FieldTagElement.Value.Quality;
                        quality.TagStatus = TagStatus.ReadingOrReady;
                        TagValue val = new TagValue(FieldTagElement.Value.Value, quality, FieldTagElement.Value.Timestamp, FieldTagElement.Value.QualityTimestamp, FieldTagElement.Value.ValueTimestamp);
                        _validTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                    }
                    else
                    {
                        TagValue val = new TagValue(null, Quality.BadGeneral, 0);
                        _validTagElement.SetValue(val, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                    }
                }
                return _validTagElement;
            }
        }

        public ITagElement[] ExistingTagElements
        {
            get
            {
                // Returns a copy of the list, so callers can iterate it while new elements are
                // being added to the tag.
                return _existingTagElements.ToArray();
            }
        }

        public DataSource DataSource
        {
            get
            {
                return _dataSource;
            }
        }

        public virtual bool IsMemoryMode
        {
            get
            {
                return (this.DataSource.IsMemoryMode);
            }
        }

        public virtual void Initialize()
        {
            if (!_initialized)
            {
                //Create "" and "Field" TagElements so that DefaultTagElement always references
                //a valid TagElement reference.
                bool _dummy;
                // The returned element and created flag are not needed; the calls run only for the
                // getters' side effect of creating and registering both elements.
                GetOrCreateTagElement("", out _dummy);
                GetOrCreateTagElement("Field", out _dummy);
                // Links the empty-name element to Field even if an override mode was already
                // cached; ResolveElements or the cache and peer update paths repoint it to
                // Override when the mode requires.
                _defaultTagElement.UpdateReference(_fieldTagElement);
                _initialized = true;
            }
        }

        public void Subscribe(SubscriptionProxy subProxy, IList<PSIAttribute> attributes, bool active, out ISubscription subAdded)
        {
            bool _dummy;
            // GetElement creates a known element that did not exist yet, so a subscription to any
            // of the seven known names finds an element; only unknown names give null.
            ITagElement tagElement = GetElement(subProxy.ElementName, out _dummy);
            if (tagElement != null)
            {
                //Tag owns the element, pass on handling of request to TagElement.
                tagElement.Subscribe(subProxy, attributes, active, out subAdded);
            }
            else
            {
                // The forced push makes the proxy deliver BadInvalidTag at once even if its value
                // looks unchanged, and no ISubscription is returned for it.
                bool forcePush = true;
                subProxy.SetValue(new TagValue(null, Quality.BadInvalidTag, System.DateTime.UtcNow.ToFileTime()), forcePush);
                subAdded = null; //Behaviour of C-Bus server is to return an error code and not
                //even create the ISubscription.
            }
        }
        public void Unsubscribe(SubscriptionProxy subProxy, out ISubscription subRemoved)
        {
            bool _dummy;
            // As with Subscribe, this lookup can create a known element that was never subscribed;
            // only unknown names lead to a null subRemoved.
            ITagElement tagElement = GetElement(subProxy.ElementName, out _dummy);
            //A sppropial case arises when, during remote error handling, a server becomes disconnected, and
            //then a quick reconnect and addition of a subscription (and its corresponding tag element) occurs,
            //all under a second or so. In that specific case, when the original requests are processed, the
            //tag element is found to be missing.
            // NB: no need to update item here, no more items will be coming through since disconnected from datasource
            if (tagElement != null)
            {
                tagElement.Unsubscribe(subProxy, out subRemoved);
            }
            else
            {
                subRemoved = null;
            }
        }
        /// <summary>
        /// Virtual so subclasses can map extra element names; the base recognises only the seven
        /// known names, case-insensitively, and returns null with elementJustCreated false for
        /// anything else.
        /// </summary>
        public virtual ITagElement GetElement(string elementName, out bool elementJustCreated)
        {
            ITagElement tagElement = GetOrCreateTagElement(elementName, out elementJustCreated);
            return tagElement;
        }
        public void InitializeElement(TagValue tagValue, string elementName)
        {
            bool dummy;
            ITagElement existingTagElement = GetElement(elementName, out dummy);
            if (existingTagElement != null)
            {
                // The value is stored with AlwaysOnUpdate and without the quality rework done by
                // UpdateReceivedFromCache; unknown element names are ignored.
                existingTagElement.SetValue(tagValue, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }

        public int NumSubscriptions
        {
            // Only elements that are TagBaseElement instances are counted, each contributing its
            // own subscription count; elements never created add nothing.
            get { return _existingTagElements.OfType<TagBaseElement>().Sum(te => te.NumSubscriptions); }
        }

        public bool HasSubscription()
        {
            // Stops at the first element with a subscription; with no elements created yet the
            // result is false.
            foreach (ITagElement te in _existingTagElements)
            {
                if (te.HasSubscription())
                {
                    return true;
                }
            }
            return false;
        }
        public virtual void MarkForRemoval()
        {
            _isMarkedForRemoval = true;
        }

        public virtual void Cleanup()
        {

        }

        public void PhysicalElementUpdated(TagElement updatedPhysicalTagElement, TagValue oldTagValue, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            //Update any proxy elements if they reference this element
            //Careful of threading and locking issues here; this method
            //is called synchronously from a physical element's SetValue()
            //method.
            if (_defaultTagElement != null)
            {
                // Only the default proxy is told about physical changes, with the old value,
                // update mode and transaction id; before the proxy exists the call does nothing.
                _defaultTagElement.CheckForUpdate(updatedPhysicalTagElement, oldTagValue, valueUpdateMode, transactionId, serverClientUpdateMode);
            }
        }

        public void DatasourceStatusChangedUpdate(bool online, Quality quality, ValueUpdateMode updateMode)
        {
            TagValue field = FieldTagElement.Value;
            // Replaces only the field quality while keeping its value and all three timestamps;
            // AlterQualityInternalBits then puts the field's current tag status back, so a
            // TagUnderControl status survives a data-source status change.
            TagValue val = new TagValue(field.Value, quality, FieldTagElement.Value.Timestamp, FieldTagElement.Value.QualityTimestamp, FieldTagElement.Value.ValueTimestamp);
            FieldTagElement.SetValue(AlterQualityInternalBits(FieldTagElement.Value, val), updateMode, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
        }

        public void ControlModeChangedUpdate(bool on)
        {
            // On maps to 1 and off to 0. If the control element does not exist yet, reading it
            // creates it with 0, so a call with off then changes nothing else.
            int controlValue = on ? 1 : 0;
            if (controlValue != (int)ControlModeTagElement.Value.Value)
            {
                // The new mode keeps the control element's existing quality and takes the current
                // time, written with IfChanged.
                TagValue ctlVal = new TagValue(new PSIValue<int>(controlValue), ControlModeTagElement.Value.Quality, DateTime.UtcNow.ToFileTime());
                ControlModeTagElement.SetValue(ctlVal, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);

                Quality fieldQuality = FieldTagElement.Value.Quality;
                // The field's tag status follows the mode: TagUnderControl when on, ReadingOrReady
                // when off, with value and quality and value timestamps kept.
                fieldQuality.TagStatus = on ? TagStatus.TagUnderControl : TagStatus.ReadingOrReady;
                TagValue fieldVal = new TagValue(FieldTagElement.Value.Value, fieldQuality, DateTime.UtcNow.ToFileTime(), FieldTagElement.Value.QualityTimestamp, FieldTagElement.Value.ValueTimestamp);
                FieldTagElement.SetValue(fieldVal, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }

        public void NotifySyncAttemptCompleted()
        {
            TagValue field = FieldTagElement.Value;
            Quality originalQuality = FieldTagElement.Value.Quality;
            // Only in memory mode: a field whose quality is not GoodGeneral, such as the
            // BadLastKnown seeded before peers synchronise, is raised to GoodGeneral keeping its
            // value, its main timestamp and, through AlterQualityInternalBits, its tag status.
            if (_dataSource.IsMemoryMode && originalQuality != Quality.GoodGeneral)
            {
                TagValue val = new TagValue(FieldTagElement.Value.Value, Quality.GoodGeneral, FieldTagElement.Value.Timestamp);
                FieldTagElement.SetValue(AlterQualityInternalBits(FieldTagElement.Value, val), ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }

        public void UpdateReceivedFromCache(TagValue tagValue, string elementName)
        {
            // Stays empty unless the cached element is OverrideMode, in which case it names the
            // element the default proxy should reference.
            string referencedElementName = string.Empty;
            Quality quality = tagValue.Quality;
            bool _dummy;
            ITagElement tagElement = GetElement(elementName, out _dummy);
            if (tagElement != null)
            {
                // Field from cache: outside memory mode a Good or Uncertain value becomes
                // BadLastKnown, while a Bad one keeps its quality; in memory mode with
                // synchronised peers any quality becomes GoodGeneral unless it was
                // Uncertain/OutOfRange, so a cached BadGeneral turns GoodGeneral; in memory mode
                // without synchronisation it becomes BadLastKnown.
                if (tagElement == _fieldTagElement)
                {
                    if (!IsMemoryMode)
                    {
                        if (quality.GeneralStatus == QualityGeneral.Good || quality.GeneralStatus == QualityGeneral.Uncertain)
                        {
                            quality = Quality.BadLastKnown;
                        }
                    }
                    else if (DataSource.PeerDataSourcesState == PSI.PeerDataSourceState.Synchronised)
                    {
                        bool outOfRange = (tagValue.Quality.GeneralStatus == QualityGeneral.Uncertain &&
                                           tagValue.Quality.Substatus == PSIConstants.QualitySubstatusUncertain.Value.OutOfRange);
                        if (!outOfRange)
                        {
                            quality = Quality.GoodGeneral;
                        }
                    }
                    else
                    {
                        quality = Quality.BadLastKnown;
                    }
                    // In every Field case the cached tag status is carried over, so a cached
                    // TagUnderControl survives the quality rewrite.
                    quality.TagStatus = tagValue.Quality.TagStatus;
                }
                else if (tagElement == _overrideModeTagElement)
                {
                    // A cached override mode without synchronised peers cannot be confirmed, so it
                    // becomes UncertainNotReplicated, matching the rule used when the element is
                    // created.
                    if (DataSource.PeerDataSourcesState != PSI.PeerDataSourceState.Synchronised)
                    {
                        quality = Quality.UncertainNotReplicated;
                    }
                    // Mode 0 selects Field; any other cached mode selects Override for the default
                    // proxy.
                    referencedElementName = (int)tagValue.Value == 0 ? TagElement.FieldName : TagElement.OverrideName;
                }
                else if (tagElement == _controlModeTagElement && DataSource.PeerDataSourcesState != PSI.PeerDataSourceState.Synchronised)
                {
                    quality = Quality.UncertainNotReplicated;
                }

                // A new TagValue is built only when the quality was rewritten, keeping all three
                // timestamps of the cached value.
                if (quality != tagValue.Quality)
                {
                    tagValue = new TagValue(tagValue.Value, quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp);
                }
                tagElement.SetValue(tagValue, ValueUpdateMode.AlwaysOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);

                //Point the default element at the source chosen by the cached override mode
                if (referencedElementName != string.Empty && _defaultTagElement.ReferencedTagElement.Name != referencedElementName)
                {
                    // Override is created here on demand if missing, starting with BadInvalidData
                    // quality until a value arrives for it.
                    ITagElement referencedElement = GetOrCreateTagElement(referencedElementName, out _dummy);
                    _defaultTagElement.UpdateReference(referencedElement);
                }
            }
        }

        public void UpdateReceivedFromPeer(TagValue tagValue, string elementName)
        {
            bool _dummy;
            ITagElement tagElement = GetElement(elementName, out _dummy);
            if (tagElement != null)
            {
                TagValue oldTagValue = tagElement.Value;
                // Peer values are stored with TimestampOnUpdate; the old value is captured first
                // so the mode checks below can tell whether the peer actually changed it.
                tagElement.SetValue(tagValue, ValueUpdateMode.TimestampOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);

                if (tagElement == _fieldTagElement)
                {
                    // Only FieldTag instances react further to a replicated field value; other tag
                    // types just store it.
                    FieldTag fieldTag = this as FieldTag;
                    if (fieldTag != null)
                    {
                        fieldTag.ForceUpdate();
                    }
                }

                // A changed override mode repoints the default proxy: 0 keeps Field and
                // ReadingOrReady, any other value selects Override and marks it TagUnderOverride.
                // Unlike ResolveElements, no value is copied between elements here.
                if (tagElement == _overrideModeTagElement && oldTagValue.Value != tagElement.Value.Value)
                {
                    TagStatus status = TagStatus.ReadingOrReady;
                    ITagElement refElement = FieldTagElement;
                    if ((int)tagValue.Value != 0)
                    {
                        status = TagStatus.TagUnderOverride;
                        refElement = OverrideTagElement;
                    }
                    OverrideTagElement.SetTagStatus(status, ValueUpdateMode.TimestampOnUpdate);
                    if (_defaultTagElement.ReferencedTagElement != refElement)
                    {
                        _defaultTagElement.UpdateReference(refElement);
                    }
                }
                else if (tagElement == _controlModeTagElement && oldTagValue.Value != tagElement.Value.Value)
                {
                    TagStatus status = TagStatus.ReadingOrReady;
                    // Control mode 1 marks the field TagUnderControl; any other value gives
                    // ReadingOrReady, mirroring UpdateTagStatusControlMode.
                    if ((int)tagValue.Value == 1)
                    {
                        status = TagStatus.TagUnderControl;
                    }
                    FieldTagElement.SetTagStatus(status, ValueUpdateMode.TimestampOnUpdate);
                }
            }
        }

        public void UpdateReceivedFromDevice(TagValue tagValue, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            // A negative timestamp or one beyond DateTime.MaxValue as a file time is only logged
            // at verbose level; the update is still applied.
            if ((long)tagValue.Timestamp < 0 || (long)tagValue.Timestamp > DateTime.MaxValue.ToFileTime())
            {
                Logger.Write("UpdateReceivedFromDevice", "Invalid Timestamp Received for Tag: " + _name, 30, System.Diagnostics.TraceEventType.Verbose, "PSIServer");
            }

            // A Good value outside the scaler's RangeLow..RangeHigh is downgraded to Uncertain
            // with substatus OutOfRange and the reported limit, which also keeps it out of Valid
            // below; values already Uncertain or Bad are not checked.
            if (_valueScaler != null && tagValue.Quality.GeneralStatus == QualityGeneral.Good)
            {
                QualityLimit scaledLimit = TagValueScaling.GetPSIValueQualityLimit(tagValue.Value, _valueScaler.RangeLow, _valueScaler.RangeHigh);
                if (scaledLimit != QualityLimit.None)
                {
                    Quality scaledQuality = tagValue.Quality;
                    scaledQuality.LimitStatus = scaledLimit;
                    scaledQuality.GeneralStatus = QualityGeneral.Uncertain;
                    scaledQuality.Substatus = PSIConstants.QualitySubstatusUncertain.Value.OutOfRange;
                    tagValue.Quality = scaledQuality;
                }
            }

            TagValue oldFieldValue = FieldTagElement.Value;
            // The field keeps its own tag status whatever the device sent, so a TagUnderControl
            // set by the server is not lost on each reading.
            FieldTagElement.SetValue(AlterQualityInternalBits(oldFieldValue, tagValue), valueUpdateMode, transactionId, serverClientUpdateMode);
            // Valid and, in AlwaysOverride mode, Override follow the device only for Good values
            // without a limit or with a Constant limit. Valid takes the device quality as sent;
            // Override keeps its own tag status. Override is not touched when no OverrideMode
            // element exists.
            if (QualityAffectsValidElement(tagValue.Quality))
            {
                ValidTagElement.SetValue(tagValue, valueUpdateMode, transactionId, serverClientUpdateMode);
                if (_overrideModeTagElement != null)
                {
                    if ((int)OverrideModeTagElement.Value.Value == (int)TagValueOverrideMode.AlwaysOverride)
                    {
                        OverrideTagElement.SetValue(AlterQualityInternalBits(OverrideTagElement.Value, tagValue), valueUpdateMode, transactionId, serverClientUpdateMode);
                    }
                }
            }
        }

        public void ResolveElements()
        {
            ITagElement refElement = null;
            ITagElement valueElement = null;
            int mode = 0;
            TagStatus status = TagStatus.ReadingOrReady;
            bool _dummy;

            // No OverrideMode element, or mode DataFromField: Field is both the proxy's reference
            // and the value source, and any status left on an existing Override is reset to
            // ReadingOrReady, written only if it differs.
            if (!(_overrideModeTagElement != null && (int)OverrideModeTagElement.Value.Value != (int)TagValueOverrideMode.DataFromField))
            {
                refElement = GetOrCreateTagElement(TagElement.FieldName, out _dummy);
                valueElement = GetOrCreateTagElement(TagElement.FieldName, out _dummy);

                if (_overrideTagElement != null)
                {
                    Quality quality = OverrideTagElement.Value.Quality;
                    quality.TagStatus = TagStatus.ReadingOrReady;
                    if (quality != OverrideTagElement.Value.Quality)
                    {
                        TagValue val = new TagValue(OverrideTagElement.Value.Value, quality, DateTime.UtcNow.ToFileTime(), OverrideTagElement.Value.QualityTimestamp, OverrideTagElement.Value.ValueTimestamp);
                        OverrideTagElement.SetValue(val, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
                    }
                }
            }
            else
            {
                // Otherwise the proxy references Override marked TagUnderOverride, and Override's
                // value comes from Field (OverrideInvalidOnly), from Override itself
                // (ManualOverride) or from Valid (OverrideUncertainOnly and AlwaysOverride).
                mode = (int)OverrideModeTagElement.Value.Value;
                status = TagStatus.TagUnderOverride;
                refElement = GetOrCreateTagElement(TagElement.OverrideName, out _dummy);
                switch ((TagValueOverrideMode)mode)
                {
                    case TagValueOverrideMode.OverrideInvalidOnly:
                        valueElement = GetOrCreateTagElement(TagElement.FieldName, out _dummy);
                        break;
                    case TagValueOverrideMode.ManualOverride:
                        valueElement = GetOrCreateTagElement(TagElement.OverrideName, out _dummy);
                        break;
                    case TagValueOverrideMode.OverrideUncertainOnly:
                        valueElement = GetOrCreateTagElement(TagElement.ValidName, out _dummy);
                        break;
                    case TagValueOverrideMode.AlwaysOverride:
                        valueElement = GetOrCreateTagElement(TagElement.ValidName, out _dummy);
                        break;
                }
            }
            //NOTE: special processing for 'Field' element in FieldTag - so it will send a 'Read' request to the Field
            if (refElement == FieldTagElement)
            {
                FieldTag fieldTag = this as FieldTag;
                if (fieldTag != null)
                {
                    fieldTag.UpdateValues();
                }
            }

            // The chosen value is copied into the reference element with a fresh timestamp and
            // IfChanged. For example with OverrideUncertainOnly, Override receives Valid's value
            // and quality with TagUnderOverride status; in the Field case the field's own quality
            // and tag status are written back unchanged.
            Quality value_quality = valueElement.Value.Quality;
            if (status == TagStatus.TagUnderOverride)
                value_quality.TagStatus = status;
            TagValue overriddenValueTagValue = new TagValue(valueElement.Value.Value, value_quality, DateTime.UtcNow.ToFileTime(), valueElement.Value.QualityTimestamp, valueElement.Value.ValueTimestamp);
            refElement.SetValue(overriddenValueTagValue, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            _defaultTagElement.UpdateReference(refElement);
        }
        public void UpdateTagStatusControlMode()
        {
            Quality currentFieldQuality = FieldTagElement.Value.Quality;
            // Missing control element or value 0 gives ReadingOrReady; any other value gives
            // TagUnderControl. The field is rewritten only when this differs from its current tag
            // status, keeping its value and quality and value timestamps.
            if (_controlModeTagElement == null || (int)ControlModeTagElement.Value.Value == 0)
            {
                currentFieldQuality.TagStatus = TagStatus.ReadingOrReady;
            }
            else
            {
                currentFieldQuality.TagStatus = TagStatus.TagUnderControl;
            }

            if (currentFieldQuality.TagStatus != FieldTagElement.Value.Quality.TagStatus)
            {
                TagValue fieldVal = new TagValue(FieldTagElement.Value.Value, currentFieldQuality, DateTime.UtcNow.ToFileTime(), FieldTagElement.Value.QualityTimestamp, FieldTagElement.Value.ValueTimestamp);
                FieldTagElement.SetValue(fieldVal, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }
        public void ResetStatus(ReadWriteTagStatus status)
        {
            //Clear single status bit; remaining status[es] will remain set
            if (_statusTagElement != null)
            {
                // Clears only the given flag: for example a flag of 0x01 cleared from 0x05 leaves
                // 0x04. Quality resets to GoodGeneral, and nothing happens before the Status
                // element exists.
                int currentStatus = (int)(StatusTagElement.Value.Value) & ~(int)(status);
                TagValue val = new TagValue(new PSIValue<int>(currentStatus), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
                StatusTagElement.SetValue(val, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }

        public void SetStatus(ReadWriteTagStatus status)
        {
            if (_statusTagElement != null)
            {
                // With no stored value the flag is written as given; otherwise it is merged with
                // the current bits.
                int statusValue = (int)status;

                if (StatusTagElement.Value.Value != null)
                {
                    // A flag lying entirely within the read mask replaces the read bit and keeps
                    // the write bits; any other flag replaces the write bits and keeps the read
                    // bit. For example a read flag 0x01 on 0x04 gives (0x04 & 0x0E) | 0x01 = 0x05,
                    // and a write flag 0x08 on 0x05 gives (0x05 & 0x01) | 0x08 = 0x09. A flag of 0
                    // takes the read branch and clears the read bit.
                    if (((int)status & TagStatusReadMask) == (int)status)
                    {
                        //Read action - only replace the read bit
                        statusValue = ((int)StatusTagElement.Value.Value & TagStatusWriteMask) | (int)status;
                    }
                    else
                    {
                        //Write action - only replace the (add/remove/replace) write bits
                        statusValue = ((int)StatusTagElement.Value.Value & TagStatusReadMask) | (int)status;
                    }

                }
                TagValue val = new TagValue(new PSIValue<int>(statusValue), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
                StatusTagElement.SetValue(val, ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }

        public void NotifyLastPeerSynchronised()
        {
            // Only mode elements that already exist are touched; ones created later take
            // GoodGeneral from the peer state at creation. Values are kept and only quality and
            // timestamp change.
            if (_controlModeTagElement != null)
            {
                ControlModeTagElement.SetValue(new TagValue(ControlModeTagElement.Value.Value, Quality.GoodGeneral, DateTime.UtcNow.ToFileTime()), ValueUpdateMode.TimestampOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
            if (_overrideModeTagElement != null)
            {
                OverrideModeTagElement.SetValue(new TagValue(OverrideModeTagElement.Value.Value, Quality.GoodGeneral, DateTime.UtcNow.ToFileTime()), ValueUpdateMode.TimestampOnUpdate, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }
        public void NotifyFirstPeerDisconnected()
        {
            // Counterpart of NotifyLastPeerSynchronised: the same existing elements keep their
            // values but get UncertainNotReplicated, written with IfChanged.
            if (_controlModeTagElement != null)
            {
                ControlModeTagElement.SetValue(new TagValue(ControlModeTagElement.Value.Value, Quality.UncertainNotReplicated, DateTime.UtcNow.ToFileTime()), ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
            if (_overrideModeTagElement != null)
            {
                OverrideModeTagElement.SetValue(new TagValue(OverrideModeTagElement.Value.Value, Quality.UncertainNotReplicated, DateTime.UtcNow.ToFileTime()), ValueUpdateMode.IfChanged, 0, ValueUpdateModeServerClient.ClientOtherUpdate);
            }
        }
        #region IPSITag Methods
        public bool IsFieldValue(ITagElement tagElement)
        {
            TagElementProxy proxyElement = tagElement as TagElementProxy;
            // True for Field itself or any proxy currently referencing Field; read and write use
            // it to decide whether a request goes to the device. Reading FieldTagElement creates
            // Field if it is missing.
            return ((tagElement == FieldTagElement) || (proxyElement != null && proxyElement.ReferencedTagElement == FieldTagElement));
        }
        #endregion

        #region NEW INTERNAL METHODS
        public void NotifyDataSourceOnValueChanged(ITagElement element, TagValue oldValue, TagValue newValue, ValueUpdateMode valueUpdateMode)
        {
            // Does nothing when the tag has no data source.
            if (_dataSource != null)
            {
                _dataSource.OnValueChanged(element, oldValue, newValue, valueUpdateMode);
            }
        }

        /// <summary>
        /// Creates an instance of Subscription for this type of tag
        /// </summary>
        public virtual Subscription CreateSubscription(IList<PSIAttribute> attributes, ITagElement tagElement, bool active)
        {
            return new Subscription(this, tagElement, attributes, active);
        }

        /// <summary>
        /// Setting this false lets Initialize run again, which re-links the default proxy to Field.
        /// </summary>
        protected bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }
        #endregion

        #region private methods
        ITagElement GetOrCreateTagElement(string elementName, out bool elementJustCreated)
        {
            ITagElement tagElement = null;
            elementJustCreated = false;
            // Names are matched case-insensitively against the seven known element names, the
            // empty name selecting the default proxy. elementJustCreated is true only when the
            // backing field was null before the getter ran; a name matching none of them, null
            // included, returns null.
            if (String.Compare(elementName, "", true) == 0)
            {
                if (_defaultTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = DefaultTagElement;
            }
            else if (String.Compare(elementName, TagElement.FieldName, true) == 0)
            {
                if (_fieldTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = FieldTagElement;
            }

            else if (String.Compare(elementName, TagElement.ValidName, true) == 0)
            {
                if (_validTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = ValidTagElement;
            }
            else if (String.Compare(elementName, TagElement.OverrideName, true) == 0)
            {
                if (_overrideTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = OverrideTagElement;
            }
            else if (String.Compare(elementName, TagElement.OverrideModeName, true) == 0)
            {
                if (_overrideModeTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = OverrideModeTagElement;
            }
            else if (String.Compare(elementName, TagElement.ControlModeName, true) == 0)
            {
                if (_controlModeTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = ControlModeTagElement;
            }
            else if (String.Compare(elementName, TagElement.StatusName, true) == 0)
            {
                if (_statusTagElement == null)
                {
                    elementJustCreated = true;
                }
                tagElement = StatusTagElement;
            }
            return tagElement;
        }
        bool DataValid(ITagElement element, WriteTagData tagData, out bool bIndexError)
        {
            IPSIValue dataValue = tagData.RawValue;
            int[] indices = tagData.Indices;
            bIndexError = false;
            // Array elements need a first index within 0..ArraySize-1, and a failure is logged and
            // sets bIndexError so the caller reports BadInvalidData. For example with ArraySize 4
            // an index of 4 fails and the log shows range 0..3.
            if (element.DataType.IsArray)
            {
                if (indices == null || indices[0] < 0 || indices[0] >= element.DataType.ArraySize)
                {
                    Logger.Write("Tag::DataValid - FailedArrayIndexOutOfRange Write " + tagData.Tag._name + "[" + (indices != null ? indices[0].ToString() : "null") + "], range=0.." + (element.DataType.ArraySize - 1),
                                 0, System.Diagnostics.TraceEventType.Error, "PSIServer");
                    bIndexError = true;
                    return false;
                }
            }
            else
            {
                // Scalar elements accept no indices or exactly one index of 0; anything else fails
                // without setting bIndexError, which the caller reports as BadValueType.
                if (indices != null && ((indices.Length > 1) || indices[0] != 0))
                {
                    return false;
                }
            }
            switch (element.Name)
            {
                // A non-zero status write must equal the current bits with the read bit cleared or
                // with the write bits cleared; 0 is accepted and arrays are rejected. For example
                // with current 0x05 the accepted non-zero values are 0x04 and 0x01.
                case TagElement.StatusName:
                    {
                        int currentStatus = (int)StatusTagElement.Value.Value;
                        int newStatus = (int)dataValue;
                        if (!dataValue.IsArray)
                        {
                            if (newStatus != 0)
                            {
                                //  Typically, adding a 1 to R-W
                                if (((currentStatus & ~TagStatusReadMask) != (newStatus)) &&
                                    ((currentStatus & ~TagStatusWriteMask) != (newStatus)))
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                // Control mode accepts only a scalar 0 or 1.
                case TagElement.ControlModeName:
                    if (!dataValue.IsArray)
                    {
                        if (((int)dataValue != 0) && ((int)dataValue != 1))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // Override mode accepts only scalars that are defined TagValueOverrideMode values;
                // other elements pass once the index check succeeded.
                case TagElement.OverrideModeName:
                    if (!dataValue.IsArray)
                    {
                        if (!Enum.IsDefined(typeof(TagValueOverrideMode), (int)dataValue))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
        bool ReadOnly(ITagElement tagElement)
        {
            TagElementProxy proxyElement = tagElement as TagElementProxy;
            // Besides the element's own flag, AlwaysOverride mode makes any TagElementProxy
            // element (here the default proxy) and Override read-only, since in that mode Override
            // is fed from device values.
            if (tagElement.ReadOnly || (_overrideModeTagElement != null &&
                (int)OverrideModeTagElement.Value.Value == (int)TagValueOverrideMode.AlwaysOverride &&
                ((proxyElement != null && tagElement == proxyElement) || tagElement == _overrideTagElement)))
            {
                return true;
            }
            return false;
        }
        bool PerformWrite(Task<WriteTagData, TagWriteStatus> writeTagTask, bool fromClient)
        {
            // Shared write path for client writes (fromClient true, forwarded to peers) and
            // standby writes. Returns true when the task's status is final on return, and false
            // when a device write was queued and the task will be completed from that write's
            // callback.
            WriteTagData tagData = writeTagTask.Prop1;
            int[] indices = tagData.Indices;
            string elementName = tagData.ElementName;
            ValueUpdateMode updateMode = tagData.UpdateMode;
            bool elementJustCreated;
            ITagElement tagElement = GetElement(elementName, out elementJustCreated);
            // Elements hold raw values; the client's value is in the scaling mode its attributes name.
            if (tagData.RawValue == null)
            {
                IPSIValue rawValue = tagData.Value;
                if (tagElement != null && tagElement.ValueScaler != null && rawValue != null)
                    tagElement.ValueScaler.ConvertValueFromScaledToRaw(tagData.Value, out rawValue, PSIAttribute.GetScalingMode(tagData.Attributes));
                tagData.RawValue = rawValue;
            }
            bool readOnly = false;
            bool bDataValid = true;
            bool arrayIndexError = false;
            // A client write to Override whose item-name attribute is "q" changes only the
            // override quality and skips the read-only and data checks.
            bool qualityUpdate = (fromClient && tagElement != null && (tagElement == _overrideTagElement) && (String.Compare(PSIAttribute.GetItemName(tagData.Attributes), "q", true) == 0));
            if (!qualityUpdate && tagElement != null)
            {
                readOnly = ReadOnly(tagElement);
                bDataValid = DataValid(tagElement, tagData, out arrayIndexError);
            }

            if (qualityUpdate)
            {
                // This is a special case - used for country specific features
                // attempts to set our read or invalid tags to various values, but we want to retain
                // the original quality of the read or invalid data

                if (tagData.RawValue.GetTypeCode() != TypeCode.UInt64)
                {
                    // quality is a ulong - nothing else is valid
                    writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadValueType);
                    return true;
                }
                Quality updateQuality = new Quality(tagData.RawValue.GetAsUInt64(0));
                {
                    TagValue field = tagElement.Value;
                    Timestamp ts = DateTime.UtcNow;
                    IPSIValue newVal = field.Value;
                    // An array override value is reduced to a scalar built from its first entry
                    // before the new quality is attached; a null or scalar value is kept as it is.
                    if (field.Value != null && field.Value.IsArray && field.Value.ArraySize > 0)
                    {
                        // Work out the typecode of the value and create a scalar of that type
                        newVal = IPSIValue.CreatePSIValue(field.Value.GetTypeCode(), field.Value.GetAsIConvertible(0));
                    }
                    // Timestamp and quality timestamp take the current time, while the value
                    // timestamp is kept because the value itself is unchanged.
                    TagValue overriddenValueTagValue = new TagValue(newVal, updateQuality, ts, ts, field.ValueTimestamp);
                    if (fromClient)
                        _dataSource.SendUpdateToPeers(writeTagTask);
                    // Override's own tag status replaces the one carried in the written quality,
                    // so TagUnderOverride set by the server remains.
                    overriddenValueTagValue = AlterQualityInternalBits(field, overriddenValueTagValue);
                    tagElement.SetValueOnWrite(overriddenValueTagValue, updateMode, indices);
                    // NOTE: we don't require device writes, cos we are not actually changing the value,
                    // so no real update of the device - but if any subscribers
                    // have asked for initial value updates, we'll push an update event down the pipe
                }
            }
            else
            {
                if (tagElement != null && (!readOnly) && bDataValid)
                {
                    TagValue oldTagValue = tagElement.Value;

                    //We are throwing away any quality that has been set by the client against the value, but
                    //for non-read-only tags we only look at the value part anyway
                    TagValue writeTagValue;
                    Timestamp ts = DateTime.UtcNow;
                    // Client-supplied quality is discarded; the write starts as GoodGeneral at the
                    // current time and may be reworked per element below.
                    writeTagValue = new TagValue(tagData.RawValue, Quality.GoodGeneral, ts);

                    // Peers receive the client write before the local element changes; standby
                    // writes are not forwarded again.
                    if (fromClient)
                        _dataSource.SendUpdateToPeers(writeTagTask);

                    TagElementProxy proxyTagElement = tagElement as TagElementProxy;
                    FieldDataSource fieldDataSource = _dataSource as FieldDataSource;
                    // Field values on a field data source go to the device, unless the control
                    // mode is 1, which rejects the write with BadDeviceUnderExternalControl and
                    // returns true.
                    if (fieldDataSource != null && IsFieldValue(tagElement))
                    {
                        bool underControl = false;
                        if (_controlModeTagElement != null)
                        {
                            TagValue controlModeTagValue = ControlModeTagElement.Value;
                            if ((int)controlModeTagValue.Value == 1)
                            {
                                underControl = true;
                            }
                        }
                        if (!underControl)
                        {
                            // The client task is handed over to a separate device-write task on
                            // the data source's task queue; marking it CompleteManually and
                            // returning false leaves its completion to the callback below.
                            writeTagTask.CompleteManually = true;
                            Task<WriteTagData, TagWriteStatus> newTask = new Task<WriteTagData, TagWriteStatus>(writeTagTask.Prop1, _dataSource.TaskQueue,
                                (t) =>
                                {
                                    SetStatus(ReadWriteTagStatus.WriteInProgress);
                                    fieldDataSource.WriteToDevice(t);
                                });
                            newTask.Completed.Register(_dataSource.TaskQueue, new TaskCallbackMethod<ITask>(
                                (completedTask) =>
                                {
                                    Task<WriteTagData, TagWriteStatus> baseTask = completedTask as Task<WriteTagData, TagWriteStatus>;
                                    if (baseTask != null)
                                    {
                                        // If successful then write the value
                                        if (baseTask.Prop2.GeneralStatus == (OperationStatus)PSIConstants.StatusIdGeneral.Value.Success ||
                                            baseTask.Prop2.GeneralStatus == (OperationStatus)PSIConstants.StatusIdGeneral.Value.WarningGeneralWriteProblem)
                                        {

                                            if (fieldDataSource.WriteLocal || fieldDataSource.IsMemoryMode)
                                            {
                                                // Applies the same out-of-range downgrade as device
                                                // updates, so a written value outside the scaler's
                                                // range is stored as Uncertain/OutOfRange and kept
                                                // out of Valid.
                                                if (_valueScaler != null)
                                                {
                                                    QualityLimit scaledLimit = TagValueScaling.GetPSIValueQualityLimit(writeTagValue.Value, _valueScaler.RangeLow, _valueScaler.RangeHigh, true);
                                                    if (scaledLimit != QualityLimit.None)
                                                    {
                                                        Quality scaledQuality = writeTagValue.Quality;
                                                        scaledQuality.LimitStatus = scaledLimit;
                                                        scaledQuality.GeneralStatus = QualityGeneral.Uncertain;
                                                        scaledQuality.Substatus = PSIConstants.QualitySubstatusUncertain.Value.OutOfRange;
                                                        writeTagValue.Quality = scaledQuality;
                                                    }
                                                }
                                                // The written element keeps its tag status; Valid
                                                // takes the value as written, and Override follows
                                                // only in AlwaysOverride mode, as in
                                                // UpdateReceivedFromDevice.
                                                tagElement.SetValueOnWrite(AlterQualityInternalBits(oldTagValue, writeTagValue), updateMode, indices);
                                                if (QualityAffectsValidElement(writeTagValue.Quality))
                                                {
                                                    this.ValidTagElement.SetValueOnWrite(writeTagValue, updateMode, indices);
                                                    if (_overrideModeTagElement != null)
                                                    {
                                                        if ((int)OverrideModeTagElement.Value.Value == (int)TagValueOverrideMode.AlwaysOverride)
                                                        {
                                                            this.OverrideTagElement.SetValueOnWrite(AlterQualityInternalBits(this.OverrideTagElement.Value, writeTagValue), updateMode, indices);
                                                        }
                                                    }
                                                }

                                            }
                                            SetStatus(ReadWriteTagStatus.WriteSucceeded); // Could return success/unknown, depending if local write
                                        }
                                        else
                                        {
                                            SetStatus(ReadWriteTagStatus.WriteFailed);
                                        }
                                        writeTagTask.Prop2 = baseTask.Prop2;
                                    }
                                    else
                                    {
                                        // A completed task of another type is treated as a failure
                                        // and reported as BadAccessDenied.
                                        SetStatus(ReadWriteTagStatus.WriteFailed);
                                        writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadAccessDenied);
                                    }
                                    writeTagTask.Complete();
                                }));
                            newTask.Execute();
                            return false;
                        }
                        else
                        {
                            writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadDeviceUnderExternalControl);
                            return true;
                        }
                    }
                    else if (tagElement == _controlModeTagElement || tagElement == _overrideModeTagElement)
                    {
                        // Mode elements take GoodGeneral when peers are synchronised and
                        // UncertainNotReplicated otherwise, matching their creation rule, with the
                        // current time as timestamp.
                        Quality updateQuality = _dataSource.PeerDataSourcesState == PSI.PeerDataSourceState.Synchronised ? Quality.GoodGeneral : Quality.UncertainNotReplicated;
                        writeTagValue = new TagValue(writeTagValue.Value, updateQuality, DateTime.UtcNow.ToFileTime());
                    }
                    else if (tagElement == proxyTagElement || tagElement == _overrideTagElement)
                    {
                        //Protect quality bits set by server - (i.e. we made this change not a real client), or
                        writeTagValue = AlterQualityInternalBits(oldTagValue, writeTagValue);
                        // Override values outside the scaler's range are downgraded to
                        // Uncertain/OutOfRange as for device updates, so an out-of-range override
                        // reads as uncertain.
                        if (_valueScaler != null)
                        {
                            QualityLimit scaledLimit = TagValueScaling.GetPSIValueQualityLimit(writeTagValue.Value, _valueScaler.RangeLow, _valueScaler.RangeHigh, true);
                            if (scaledLimit != QualityLimit.None)
                            {
                                Quality scaledQuality = writeTagValue.Quality;
                                scaledQuality.LimitStatus = scaledLimit;
                                scaledQuality.GeneralStatus = QualityGeneral.Uncertain;
                                scaledQuality.Substatus = PSIConstants.QualitySubstatusUncertain.Value.OutOfRange;
                                writeTagValue.Quality = scaledQuality;
                            }
                        }
                    }
                    // Elements not matched above, such as Status, are stored with the GoodGeneral
                    // quality built earlier.
                    tagElement.SetValueOnWrite(writeTagValue, updateMode, indices);

                    //Any time the downloadmode is written to, refresh any
                    //proxy elements on this tag so that the correct TagElement
                    //source becomes available.
                    if (tagElement == _overrideModeTagElement && oldTagValue.Value != tagElement.Value.Value)
                    {
                        // For example writing OverrideMode from DataFromField to ManualOverride
                        // repoints the default proxy to Override and marks it TagUnderOverride.
                        ResolveElements();
                    }
                    else if (tagElement == _controlModeTagElement && oldTagValue.Value != tagElement.Value.Value)
                    {
                        // A changed control mode only updates the field's tag status; the value is
                        // not touched.
                        UpdateTagStatusControlMode();
                    }
                }
                else if (readOnly)
                {
                    writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadAccessDenied);
                }
                else if (!bDataValid)
                {
                    if (arrayIndexError)
                    {
                        writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadInvalidData);
                    }
                    else
                    {
                        writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadValueType);
                    }
                }
                else
                {
                    //Tag  (or its TagElement) does not exist.
                    writeTagTask.Prop2 = new TagWriteStatus(PSIConstants.StatusIdGeneral.Value.BadInvalidTag);
                }
            }
            return true;
        }

        public bool StandbyWriteReceived(Task<WriteTagData, TagWriteStatus> writeTagTask)
        {
            // Same rules as WriteReceivedFromClient but with fromClient false, so the write is not
            // forwarded to peers and a "q" item quality write is treated as an ordinary write.
            return PerformWrite(writeTagTask, false);
        }

        /// <summary>
        /// Called by DataSource when we have client write request for this tag
        /// Only returns true if the task is completed, otherwise false will be returned where the task has completed asynchronously (or has not had an opportuntity to complete)
        /// </summary>
        public bool WriteReceivedFromClient(Task<WriteTagData, TagWriteStatus> writeTagTask)
        {
            // The client path forwards the write to peers and is the only path that accepts the
            // quality-only write to Override.
            return PerformWrite(writeTagTask, true);
        }

        /// <summary>
        /// Only returns true if the task is completed, otherwise false will be returned where the task has completed asynchronously (or has not had an opportuntity to complete)
        /// </summary>
        public bool ReadReceivedFromClient(Task<ReadTagData, TagValue> readTagTask)
        {
            ITagElement tagElement = readTagTask.Prop1.TagElement;
            FieldDataSource fieldDataSource = _dataSource as FieldDataSource;
            // Only field values on a field data source trigger a device read; any other element
            // returns true at once without touching the task.
            if (fieldDataSource != null && IsFieldValue(tagElement))
            {
                readTagTask.CompleteManually = true;
                Task<ReadTagData, TagValue> newTask = new Task<ReadTagData, TagValue>(readTagTask.Prop1, _dataSource.TaskQueue,
                                (t) =>
                                {
                                    SetStatus(ReadWriteTagStatus.ReadInProgress);
                                    fieldDataSource.ReadFromDevice(t);
                                });
                newTask.Completed.Register(_dataSource.TaskQueue, new TaskCallbackMethod<ITask>(
                                    (completedTask) =>
                                    {
                                        Task<ReadTagData, TagValue> baseTask = completedTask as Task<ReadTagData, TagValue>;
                                        // The device result is copied to the client task, and the
                                        // read-in-progress bit is cleared whether or not the read
                                        // succeeded.
                                        readTagTask.Prop2 = baseTask.Prop2;
                                        ResetStatus(ReadWriteTagStatus.ReadInProgress);
                                        readTagTask.Complete();
                                    }));
                newTask.Execute();
                return false;
            }
            else
            {
                return true;
            }
        }


        #endregion

        #region Quality
        bool QualityAffectsValidElement(Quality quality)
        {
            // Valid is fed only by Good quality with no limit or a Constant limit; for example
            // Good with a high limit, or any Uncertain or Bad quality, leaves Valid unchanged.
            return (quality.GeneralStatus == QualityGeneral.Good && (quality.LimitStatus == QualityLimit.None || quality.LimitStatus == QualityLimit.Constant));
        }
        TagValue AlterQualityInternalBits(TagValue oldTagValue, TagValue tagValue)
        {
            // Returns tagValue with its tag status replaced by the old value's, building a new
            // TagValue only when the two differ. For example a device value with ReadingOrReady
            // arriving while Field holds TagUnderControl is stored with TagUnderControl, keeping
            // all three timestamps of the new value.
            TagValue alteredTagValue = tagValue;
            Quality q;
            Quality oldQuality = oldTagValue.Quality;
            if (oldQuality.TagStatus != tagValue.Quality.TagStatus)
            {
                q = tagValue.Quality;
                q.TagStatus = oldTagValue.Quality.TagStatus;
                alteredTagValue = new TagValue(tagValue.Value, q, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp);
            }
            return alteredTagValue;
        }
        #endregion
    }
}
