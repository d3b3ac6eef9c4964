/*
 * Parses KPI settings XML into a KPISettingsValue that callers read from KPISettings once the
 * constructor returns. The constructor loads the document without an XML resolver and requires a
 * kpi root element in the vellelia namespace. populateKPI then reads the budget and target flags
 * and the name attributes. Each child of displaySettings becomes one KPIDisplaySettingsValue,
 * whose scalar fields are filled by processDisplaySettings and whose thresholds are filled by
 * processThreshold. Absent elements fall back to defaults, while present but malformed text makes
 * the Convert or Parse calls throw.
 */
namespace Torleren.Vellelia.Controls.DataHelper
{
    using System;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Helper class for processing KPI Settings XML.
    /// </summary>
    public class GetKPISettingsHelper
    {
        private const string hasBudgetNodeName = "hasBudget";
        private const string hasTargetNodeName = "hasTarget";
        private const string displaySettingsNodeName = "displaySettings";
        private const string formatNodeName = "format";
        private const string titleNodeName = "title";
        private const string unitsNodeName = "units";
        private const string maximumNodeName = "maximum";
        private const string minimumNodeName = "minimum";
        private const string minorStepNodeName = "minorStep";
        private const string stepNodeName = "step";
        private const string divideByZeroValueNodeName = "divideByZeroValue";
        private const string errorValueNodeName = "errorValue";
        private const string periodDefinitonNodeName = "periodDefinition";
        private const string fullNameAttributeName = "fullName";
        private const string displayNameAttributeName = "displayName";
        private const string colorAttributeName = "color";
        private const string thresholdsNodeName = "thresholds";

        private KPISettingsValue kpiSettings;

        public GetKPISettingsHelper(string kpiXml)
        {
            // An empty string is rejected the same way as null, both with ArgumentNullException.
            if (kpiXml == null || kpiXml.Length == 0)
            {
                throw new ArgumentNullException("kpiXml");
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the text are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.LoadXml(kpiXml);

            XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
            xnm.AddNamespace("vellelia", "http://vellelia.torleren.com");

            // The path is evaluated from the document node, so it matches only when kpi is the
            // root element.
            XmlNode kpiNode = doc.SelectSingleNode("vellelia:kpi", xnm);
            if (kpiNode == null)
            {
                throw new XmlException("Not a valid data document");
            }

            populateKPI(kpiNode);
        }

        public KPISettingsValue KPISettings
        {
            get
            {
                return kpiSettings;
            }
        }

        public static double SafeConvertDouble(string input)
        {
            if (String.Compare(double.PositiveInfinity.ToString(CultureInfo.InvariantCulture), input, false) == 0)
            {
                return Convert.ToDouble(double.PositiveInfinity, CultureInfo.InvariantCulture);
            }
            else if (String.Compare(double.NegativeInfinity.ToString(CultureInfo.InvariantCulture), input, false) == 0)
            {
                return Convert.ToDouble(double.NegativeInfinity, CultureInfo.InvariantCulture);
            }
            else if (String.Compare(double.NaN.ToString(CultureInfo.InvariantCulture), input, false) == 0)
            {
                return Convert.ToDouble(double.NaN, CultureInfo.InvariantCulture);
            }
            else
            {
                return Convert.ToDouble(input, CultureInfo.InvariantCulture);
            }
        }

        private static bool getValue(XmlNode node, string childNodeName, bool defaultValue)
        {
            // The indexer returns the first child element with this name, so any repeats after the
            // first are ignored.
            XmlNode childNode = node[childNodeName];
            if (childNode != null)
            {
                // Convert.ToBoolean accepts True or False regardless of case and throws
                // FormatException for other text, such as 1.
                return Convert.ToBoolean(childNode.InnerText, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        private static double getValue(XmlNode node, string childNodeName, double defaultValue)
        {
            double returnValue = defaultValue;

            XmlNode childNode = node[childNodeName];
            if (childNode != null)
            {
                // An element that is present overrides the default even when its text is empty;
                // that text is still handed to SafeConvertDouble.
                returnValue = SafeConvertDouble(childNode.InnerText);
            }

            return returnValue;
        }

        private static string getValue(XmlNode node, string childNodeName, string defaultValue)
        {
            XmlNode childNode = node[childNodeName];
            if (childNode != null)
            {
                // An element that is present but empty yields an empty string, not the default.
                return childNode.InnerText;
            }
            return defaultValue;
        }

        private void populateKPI(XmlNode kpiNode)
        {
            kpiSettings = new KPISettingsValue();

            // Missing flag elements count as false.
            kpiSettings.HasBudget = getValue(kpiNode, hasBudgetNodeName, false);
            kpiSettings.HasTarget = getValue(kpiNode, hasTargetNodeName, false);

            // When either name attribute is missing, the matching property keeps the value the new
            // KPISettingsValue started with.
            XmlAttribute fullNameAttribute = kpiNode.Attributes[GetKPISettingsHelper.fullNameAttributeName];
            if (fullNameAttribute != null)
            {
                kpiSettings.KPIFullName = fullNameAttribute.InnerText;
            }

            XmlAttribute displayNameAttribute = kpiNode.Attributes[GetKPISettingsHelper.displayNameAttributeName];
            if (displayNameAttribute != null)
            {
                kpiSettings.KPIDisplayName = displayNameAttribute.InnerText;
            }

            XmlNode displaySettingsNode = kpiNode[displaySettingsNodeName];
            if (displaySettingsNode != null)
            {
                // Each child node of displaySettings is one period, in document order. Its element
                // name becomes the period name after XmlConvert.DecodeName turns escapes such as
                // _x0020_ back into characters, for example Year_x0020_1 into Year 1.
                foreach (XmlNode periodNode in displaySettingsNode.ChildNodes)
                {
                    KPIDisplaySettingsValue settings = new KPIDisplaySettingsValue();
                    String periodName = XmlConvert.DecodeName(periodNode.Name);
                    settings.KPIPeriod = periodName;
                    processDisplaySettings(settings, periodNode);
                    kpiSettings.AddDisplaySettings(settings);
                }
            }
        }

        private static void processDisplaySettings(KPIDisplaySettingsValue kpiDisplaySettings, XmlNode periodNode)
        {
            // These defaults match the KPIDisplaySettingsValue field defaults except Format, which
            // here becomes an empty string rather than the class's own initial format when the
            // element is absent.
            kpiDisplaySettings.Format = getValue(periodNode, formatNodeName, String.Empty);
            kpiDisplaySettings.Title = getValue(periodNode, titleNodeName, String.Empty);
            kpiDisplaySettings.Units = getValue(periodNode, unitsNodeName, String.Empty);
            kpiDisplaySettings.Maximum = getValue(periodNode, maximumNodeName, Double.NaN);
            kpiDisplaySettings.Minimum = getValue(periodNode, minimumNodeName, Double.NaN);
            kpiDisplaySettings.MinorStep = getValue(periodNode, minorStepNodeName, Double.NaN);
            kpiDisplaySettings.Step = getValue(periodNode, stepNodeName, Double.NaN);
            kpiDisplaySettings.DivideByZeroValue = getValue(periodNode, divideByZeroValueNodeName, Double.PositiveInfinity);
            kpiDisplaySettings.DivideByZeroValue = getValue(periodNode, divideByZeroValueNodeName, Double.PositiveInfinity);
            kpiDisplaySettings.ErrorValue = getValue(periodNode, errorValueNodeName, Double.NaN);
            kpiDisplaySettings.PeriodDefinition = getValue(periodNode, periodDefinitonNodeName, String.Empty);

            XmlNode thresholdsNode = periodNode[thresholdsNodeName];
            // A null thresholdsNode is passed through as is; processThreshold then adds nothing.
            processThreshold(kpiDisplaySettings, thresholdsNode);
        }

        /// <summary>
        /// The color attribute is a 32 bit int
        /// First byte not set, second byte R, third byte G, forth byte B
        /// </summary>
        private static void processThreshold(KPIDisplaySettingsValue kpiDisplaySettings, XmlNode thresholdsNode)
        {
            if (thresholdsNode != null)
            {
                foreach (XmlNode tNode in thresholdsNode.ChildNodes)
                {
                    if (tNode != null)
                    {
                        // The name of the threshold
                        string name = XmlConvert.DecodeName(tNode.Name);
                        // Without a color attribute the threshold keeps Color.Empty.
                        System.Drawing.Color color = System.Drawing.Color.Empty;
                        XmlAttribute colorAttribute = tNode.Attributes[GetKPISettingsHelper.colorAttributeName];
                        if (colorAttribute != null)
                        {
                            string val = colorAttribute.Value;
                            // The attribute holds a decimal integer whose low three bytes are red,
                            // green and blue. Wrapping it in FromArgb(255, ...) forces full
                            // opacity whatever the top byte was, so 255 becomes opaque blue and
                            // 16711680 opaque red.
                            color = System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(int.Parse(val)));
                        }

                        // Value of the threshold
                        double thresholdValue = SafeConvertDouble(tNode.InnerText);

                        // Create the threshhold
                        Threshold threshold = new Threshold(thresholdValue, color, name);

                        // Thresholds are appended in document order to the collection already on
                        // the settings object.
                        kpiDisplaySettings.Thresholds.Add(threshold);
                    }

                }
            }
        }
    }
}
