/*
 * Subscription that stores its deadband converted to a range value and includes it when matching
 * attributes. It holds back the initial value for field values read directly from an online device
 * that is not background polled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.PSI.Server.Interfaces;

namespace Torleren.PelnoVik.DSServers
{
    public partial class BaseSubscription : Subscription
    {
        private double _rangeDeadband;
        private int _timeLastUsed;

        public BaseSubscription(BaseTag tag, ITagElement element, IList<PSIAttribute> attr, [MarshalAs(UnmanagedType.U1)] Boolean active) : base(tag, element, attr, active)
        {
            // Computed once from the construction attributes; RangeDeadband returns this stored
            // value.
            _rangeDeadband = GetDeadbandAsRange(attr);
        }

        public override double RangeDeadband
        {
            get { return _rangeDeadband; }
        }

        public int TimeLastUsed
        {
            get { return _timeLastUsed; }
            set { _timeLastUsed = value; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean AttributesMatch(IList<PSIAttribute> attributes)
        {
            // Deadbands are compared as exact doubles, so attribute lists whose deadbands convert
            // to different range values do not match even when every other attribute agrees.
            if (_rangeDeadband == GetDeadbandAsRange(attributes) && base.AttributesMatch(attributes))
            {
                return true;
            }

            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override Boolean AllowedToSendInitialValueUpdate()
        {
            BaseTag baseTag = (BaseTag)_tag;

            // Returns false only for a field value of a tag that is not in memory mode and not
            // background polled, with an online data source; every other case allows the initial
            // update.
            if (baseTag.IsFieldValue(_element) && !baseTag.IsMemoryMode)
            {
                if (baseTag.IsBackgroundPolled == false && baseTag.DataSource.IsOnline == true)
                {
                    return false;
                }
            }
            GC.KeepAlive(this);
            return true;
        }
    }
}
