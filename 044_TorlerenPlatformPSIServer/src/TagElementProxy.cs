/*
 * Element that stands in for another ITagElement chosen at run time. Type, value, scaler, tag and
 * writes are forwarded to the referenced element; with no reference it reports a null value with
 * BadGeneral quality, a null type, scaler and tag, and ignores writes. Its own subscriptions are
 * fed by CheckForUpdate, which has to be called when the referenced element changes, and by
 * UpdateReference when the target is switched.
 */
namespace Torleren.Platform.PSI.Server
{
    public sealed class TagElementProxy : TagBaseElement
    {
        private ITagElement _referencedTagElement;

        public TagElementProxy(string name, TypeDescriptor datatype, 
                                    IValueScaler valueScaler, Tag tag,
                                    bool readOnly, bool persist, bool replicateToPeers)
            :
            base(name, datatype, valueScaler, tag, readOnly, persist, replicateToPeers)
        {
        }

        #region ITagElement Members

        public override TypeDescriptor DataType
        {
            get { return (_referencedTagElement == null) ? null : _referencedTagElement.DataType; }
        }

        public override TagValue Value 
        {
            get
            {
                return (_referencedTagElement == null)
                           ? new TagValue((IPSIValue)null, Quality.BadGeneral, (Timestamp)0)
                           : _referencedTagElement.Value;
            }

            // Assignments are discarded; the value is always read from the referenced element.
            internal set
            {
            }
        }

        public override IValueScaler ValueScaler
        {
            get
            {
                return (_referencedTagElement == null) ? null : _referencedTagElement.ValueScaler;
            }
        }

        public override Tag Tag
        {
            get
            {
                return (_referencedTagElement == null) ? null : _referencedTagElement.Tag;
            }
        }

        /// <summary>
        /// Writes go straight to the referenced element and skip this proxy's base SetValue, so
        /// this proxy's subscriptions learn of them only through CheckForUpdate.
        /// </summary>
        public override void SetValue(TagValue value, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            if (_referencedTagElement != null)
            {
                _referencedTagElement.SetValue(value, valueUpdateMode, transactionId, serverClientUpdateMode);
            }
        }
        #endregion

        public ITagElement ReferencedTagElement
        {
            get
            {
                return _referencedTagElement; 
            }
        }

        /// <summary>
        /// Swaps the target and reports the switch as an Internal update, which subscriptions
        /// deliver immediately. The previous value is the old target's value, or a null BadGeneral
        /// placeholder when there was none; setting the reference to null fires nothing. Example:
        /// going from no target to element A fires with the placeholder as old value and A.Value as
        /// new.
        /// </summary>
        public void UpdateReference(ITagElement tagElement)
        {
            ITagElement curTagElement = _referencedTagElement;
            _referencedTagElement = tagElement;

            ValueUpdateMode valueUpdateMode = ValueUpdateMode.Internal;

            if (curTagElement == null)
            {
                if (tagElement == null)
                    return;

                CheckForUpdate(this._referencedTagElement, new TagValue((IPSIValue)null, Quality.BadGeneral, (Timestamp)0), valueUpdateMode, 0, ValueUpdateModeServerClient.Invalid);
                return;
            }
            if (tagElement == null)
                return;

            CheckForUpdate(this._referencedTagElement, curTagElement.Value, valueUpdateMode, 0, ValueUpdateModeServerClient.Invalid);             
        }

        /// <summary>
        /// Ignores notifications from any element other than the current reference, so updates from
        /// a target that has just been replaced are dropped.
        /// </summary>
        public void CheckForUpdate(ITagElement updatedTagElement, TagValue oldTagValue, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
        {
            if (_referencedTagElement == updatedTagElement)
                FireValueChanged(oldTagValue, updatedTagElement.Value, valueUpdateMode, transactionId, serverClientUpdateMode);
        }
    }
}
