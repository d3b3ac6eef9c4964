namespace Torleren.Vellelia.Controls.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torleren.Vellelia.Controls.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_10 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.10", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_11 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.11", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_12 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.12", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_13 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.13", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_14 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.14", resourceCulture);
            }
        }

        internal static string Torleren_Vellelia_Controls_MultiLangString_15 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.15", resourceCulture);
            }
        }

        internal static string Torleren_Vellelia_Controls_MultiLangString_16 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.16", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_4 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.4", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_5 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.5", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_6 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.6", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_7 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.7", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_8 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.8", resourceCulture);
            }
        }
        
        internal static string Torleren_Vellelia_Controls_MultiLangString_9 {
            get {
                return ResourceManager.GetString("Torleren.Vellelia.Controls.MultiLangString.9", resourceCulture);
            }
        }

        internal static string Property_Category_Analysis {
            get {
                return ResourceManager.GetString("Property.Category.Analysis", resourceCulture);
            }
        }
        
        internal static string Property_Category_Appearance {
            get {
                return ResourceManager.GetString("Property.Category.Appearance", resourceCulture);
            }
        }
        
        internal static string Property_Category_Connection {
            get {
                return ResourceManager.GetString("Property.Category.Connection", resourceCulture);
            }
        }
        
        internal static string Property_Category_Filter {
            get {
                return ResourceManager.GetString("Property.Category.Filter", resourceCulture);
            }
        }
        
        internal static string Property_Category_Instruments {
            get {
                return ResourceManager.GetString("Property.Category.Instruments", resourceCulture);
            }
        }
        
        internal static string Property_Category_Messages {
            get {
                return ResourceManager.GetString("Property.Category.Messages", resourceCulture);
            }
        }
        
        internal static string Property_Category_Samples {
            get {
                return ResourceManager.GetString("Property.Category.Samples", resourceCulture);
            }
        }
        
        internal static string Property_Category_Thresholds {
            get {
                return ResourceManager.GetString("Property.Category.Thresholds", resourceCulture);
            }
        }
        
        internal static string Property_Description_AlphaBlendFactor {
            get {
                return ResourceManager.GetString("Property.Description.AlphaBlendFactor", resourceCulture);
            }
        }
        
        internal static string Property_Description_AntiAliasing {
            get {
                return ResourceManager.GetString("Property.Description.AntiAliasing", resourceCulture);
            }
        }
        
        internal static string Property_Description_AxisColor {
            get {
                return ResourceManager.GetString("Property.Description.AxisColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_BackColor {
            get {
                return ResourceManager.GetString("Property.Description.BackColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_BandWidth {
            get {
                return ResourceManager.GetString("Property.Description.BandWidth", resourceCulture);
            }
        }
        
        internal static string Property_Description_BaseImage {
            get {
                return ResourceManager.GetString("Property.Description.BaseImage", resourceCulture);
            }
        }
        
        internal static string Property_Description_Border {
            get {
                return ResourceManager.GetString("Property.Description.Border", resourceCulture);
            }
        }
        
        internal static string Property_Description_BorderColor {
            get {
                return ResourceManager.GetString("Property.Description.BorderColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_BorderPadding {
            get {
                return ResourceManager.GetString("Property.Description.BorderPadding", resourceCulture);
            }
        }
        
        internal static string Property_Description_BorderWidth {
            get {
                return ResourceManager.GetString("Property.Description.BorderWidth", resourceCulture);
            }
        }
        
        internal static string Property_Description_BudgetColor {
            get {
                return ResourceManager.GetString("Property.Description.BudgetColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_BudgetGraphStyle {
            get {
                return ResourceManager.GetString("Property.Description.BudgetGraphStyle", resourceCulture);
            }
        }
        
        internal static string Property_Description_CenterPoint {
            get {
                return ResourceManager.GetString("Property.Description.CenterPoint", resourceCulture);
            }
        }
        
        internal static string Property_Description_CustomImageArray {
            get {
                return ResourceManager.GetString("Property.Description.CustomImageArray", resourceCulture);
            }
        }
        
        internal static string Property_Description_CustomImagePosition {
            get {
                return ResourceManager.GetString("Property.Description.CustomImagePosition", resourceCulture);
            }
        }
        
        internal static string Property_Description_DefaultProgressColor {
            get {
                return ResourceManager.GetString("Property.Description.DefaultProgressColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_Font {
            get {
                return ResourceManager.GetString("Property.Description.Font", resourceCulture);
            }
        }
        
        internal static string Property_Description_ForeColor {
            get {
                return ResourceManager.GetString("Property.Description.ForeColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_GridColor {
            get {
                return ResourceManager.GetString("Property.Description.GridColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_ImageLightStyle {
            get {
                return ResourceManager.GetString("Property.Description.ImageLightStyle", resourceCulture);
            }
        }
        
        internal static string Property_Description_KpiComponents {
            get {
                return ResourceManager.GetString("Property.Description.KpiComponents", resourceCulture);
            }
        }
        
        internal static string Property_Description_KPIPeriod {
            get {
                return ResourceManager.GetString("Property.Description.KPIPeriod", resourceCulture);
            }
        }
        
        internal static string Property_Description_LocationPath {
            get {
                return ResourceManager.GetString("Property.Description.LocationPath", resourceCulture);
            }
        }
        
        internal static string Property_Description_MessageDirectionLocation {
            get {
                return ResourceManager.GetString("Property.Description.MessageDirectionLocation", resourceCulture);
            }
        }
        
        internal static string Property_Description_NegativeColor {
            get {
                return ResourceManager.GetString("Property.Description.NegativeColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_NegativeImage {
            get {
                return ResourceManager.GetString("Property.Description.NegativeImage", resourceCulture);
            }
        }
        
        internal static string Property_Description_ParentBackColor {
            get {
                return ResourceManager.GetString("Property.Description.ParentBackColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_Password {
            get {
                return ResourceManager.GetString("Property.Description.Password", resourceCulture);
            }
        }
        
        internal static string Property_Description_PositiveColor {
            get {
                return ResourceManager.GetString("Property.Description.PositiveColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_PositiveImage {
            get {
                return ResourceManager.GetString("Property.Description.PositiveImage", resourceCulture);
            }
        }
        
        internal static string Property_Description_ProgressBarThickness {
            get {
                return ResourceManager.GetString("Property.Description.ProgressBarThickness", resourceCulture);
            }
        }
        
        internal static string Property_Description_ProgressChildBarThickness {
            get {
                return ResourceManager.GetString("Property.Description.ProgressChildBarThickness", resourceCulture);
            }
        }
        
        internal static string Property_Description_Radius {
            get {
                return ResourceManager.GetString("Property.Description.Radius", resourceCulture);
            }
        }
        
        internal static string Property_Description_RefreshPeriod {
            get {
                return ResourceManager.GetString("Property.Description.RefreshPeriod", resourceCulture);
            }
        }
        
        internal static string Property_Description_RequestDuration {
            get {
                return ResourceManager.GetString("Property.Description.RequestDuration", resourceCulture);
            }
        }
        
        internal static string Property_Description_RequestPeriod {
            get {
                return ResourceManager.GetString("Property.Description.RequestPeriod", resourceCulture);
            }
        }
        
        internal static string Property_Description_RequestPeriodType {
            get {
                return ResourceManager.GetString("Property.Description.RequestPeriodType", resourceCulture);
            }
        }
        
        internal static string Property_Description_SampleColor {
            get {
                return ResourceManager.GetString("Property.Description.SampleColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_SamplePeriod {
            get {
                return ResourceManager.GetString("Property.Description.SamplePeriod", resourceCulture);
            }
        }
        
        internal static string Property_Description_ServerName {
            get {
                return ResourceManager.GetString("Property.Description.ServerName", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowCurrentValueMarker {
            get {
                return ResourceManager.GetString("Property.Description.ShowCurrentValueMarker", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowErrors {
            get {
                return ResourceManager.GetString("Property.Description.ShowErrors", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowGridLines {
            get {
                return ResourceManager.GetString("Property.Description.ShowGridLines", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowLegend {
            get {
                return ResourceManager.GetString("Property.Description.ShowLegend", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowMarkerLabel {
            get {
                return ResourceManager.GetString("Property.Description.ShowMarkerLabel", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowMessages {
            get {
                return ResourceManager.GetString("Property.Description.ShowMessages", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowMultiColorProgress {
            get {
                return ResourceManager.GetString("Property.Description.ShowMultiColorProgress", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowPeriodStartTimeWithLabel {
            get {
                return ResourceManager.GetString("Property.Description.ShowPeriodStartTimeWithLabel", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowTarget {
            get {
                return ResourceManager.GetString("Property.Description.ShowTarget", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowThresholdMarkers {
            get {
                return ResourceManager.GetString("Property.Description.ShowThresholdMarkers", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowTitle {
            get {
                return ResourceManager.GetString("Property.Description.ShowTitle", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowTrendDirection {
            get {
                return ResourceManager.GetString("Property.Description.ShowTrendDirection", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowValueLabel {
            get {
                return ResourceManager.GetString("Property.Description.ShowValueLabel", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowValueWithLabel {
            get {
                return ResourceManager.GetString("Property.Description.ShowValueWithLabel", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShowXAxisLabel {
            get {
                return ResourceManager.GetString("Property.Description.ShowXAxisLabel", resourceCulture);
            }
        }
        
        internal static string Property_Description_ShrinkBars {
            get {
                return ResourceManager.GetString("Property.Description.ShrinkBars", resourceCulture);
            }
        }
        
        internal static string Property_Description_StartAngle {
            get {
                return ResourceManager.GetString("Property.Description.StartAngle", resourceCulture);
            }
        }
        
        internal static string Property_Description_StretchCustomImage {
            get {
                return ResourceManager.GetString("Property.Description.StretchCustomImage", resourceCulture);
            }
        }
        
        internal static string Property_Description_SweepAngle {
            get {
                return ResourceManager.GetString("Property.Description.SweepAngle", resourceCulture);
            }
        }
        
        internal static string Property_Description_TargetColor {
            get {
                return ResourceManager.GetString("Property.Description.TargetColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_ThresholdMarkerSize {
            get {
                return ResourceManager.GetString("Property.Description.ThresholdMarkerSize", resourceCulture);
            }
        }
        
        internal static string Property_Description_Title {
            get {
                return ResourceManager.GetString("Property.Description.Title", resourceCulture);
            }
        }
        
        internal static string Property_Description_TrendDirectionLocation {
            get {
                return ResourceManager.GetString("Property.Description.TrendDirectionLocation", resourceCulture);
            }
        }
        
        internal static string Property_Description_TrendDirectionSize {
            get {
                return ResourceManager.GetString("Property.Description.TrendDirectionSize", resourceCulture);
            }
        }
        
        internal static string Property_Description_Username {
            get {
                return ResourceManager.GetString("Property.Description.Username", resourceCulture);
            }
        }
        
        internal static string Property_Description_ViewName {
            get {
                return ResourceManager.GetString("Property.Description.ViewName", resourceCulture);
            }
        }
        
        internal static string Property_Description_ZeroColor {
            get {
                return ResourceManager.GetString("Property.Description.ZeroColor", resourceCulture);
            }
        }
        
        internal static string Property_Description_ZeroImage {
            get {
                return ResourceManager.GetString("Property.Description.ZeroImage", resourceCulture);
            }
        }
    }
}
