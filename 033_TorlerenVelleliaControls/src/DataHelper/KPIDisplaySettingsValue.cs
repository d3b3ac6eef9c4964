/*
 * Holds the display settings for one KPI period as plain get/set properties, which
 * GetKPISettingsHelper fills from XML. The double fields start at NaN, except DivideByZeroValue,
 * which starts at positive infinity. The threshold collection is created with the object, so
 * Thresholds is not null until a caller sets it.
 */
namespace Torleren.Vellelia.Controls.DataHelper
{
    /// <summary>
    /// Summary description for KPIDisplaySettingsValue.
    /// </summary>
    public class KPIDisplaySettingsValue
    {
        /// <summary>
        /// Only kept when the object is built directly; processDisplaySettings always assigns
        /// Format, with an empty string when the XML has none.
        /// </summary>
        private string format = "##0.0EU";
        private double divideByZeroValue = double.PositiveInfinity;
        private double errorValue = double.NaN;
        private double maximum = double.NaN;
        private double minimum = double.NaN;
        private double minorStep = double.NaN;
        private double step = double.NaN;
        /// <summary>
        /// kpiPeriod, title and units start as null, unlike periodDefinition, which starts empty.
        /// </summary>
        private string kpiPeriod;
        private string periodDefinition = string.Empty;
        private string title;
        private string units;
        /// <summary>
        /// Created here so callers can add thresholds straight away, as processThreshold does
        /// through the getter.
        /// </summary>
        private ThresholdCollection kpiThresholds = new ThresholdCollection();

        public KPIDisplaySettingsValue()
        {
        }

        public double DivideByZeroValue
        {
            get
            {
                return divideByZeroValue;
            }
            set
            {
                divideByZeroValue = value;
            }
        }

        public double ErrorValue
        {
            get
            {
                return errorValue;
            }
            set
            {
                errorValue = value;
            }
        }

        public string Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }

        public double Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
            }
        }

        public double Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
            }
        }

        public double MinorStep
        {
            get
            {
                return minorStep;
            }
            set
            {
                minorStep = value;
            }
        }

        public string KPIPeriod
        {
            get
            {
                return kpiPeriod;
            }
            set
            {
                kpiPeriod = value;
            }
        }

        public string PeriodDefinition
        {
            get
            {
                return periodDefinition;
            }
            set
            {
                periodDefinition = value;
            }
        }

        public double Step
        {
            get
            {
                return step;
            }
            set
            {
                step = value;
            }
        }

        public ThresholdCollection Thresholds
        {
            get
            {
                return kpiThresholds;
            }
            // Replacing the collection drops any thresholds added to the old one.
            set
            {
                kpiThresholds = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
            }
        }

        /// <summary>
        /// Returns Title, which is null until it is set, so a list control showing this object has
        /// no text for it before then.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
