namespace Torleren.PelnoVik.TagGen.Resources {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Localised {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localised() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Torleren.PelnoVik.TagGen.Resources.Localised", typeof(Localised).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllRowsHaveBeenDeleted {
            get {
                return ResourceManager.GetString("AllRowsHaveBeenDeleted", resourceCulture);
            }
        }
        
        internal static string AllRowsHaveBeenUnlinked {
            get {
                return ResourceManager.GetString("AllRowsHaveBeenUnlinked", resourceCulture);
            }
        }
        
        internal static string ArrayElementReferredAsArray {
            get {
                return ResourceManager.GetString("ArrayElementReferredAsArray", resourceCulture);
            }
        }
        
        internal static string DataBasesRead {
            get {
                return ResourceManager.GetString("DataBasesRead", resourceCulture);
            }
        }
        
        internal static string DataTablesUpdated {
            get {
                return ResourceManager.GetString("DataTablesUpdated", resourceCulture);
            }
        }
        
        internal static string ErrorAround {
            get {
                return ResourceManager.GetString("ErrorAround", resourceCulture);
            }
        }
        
        internal static string ErrorConvertToNumber {
            get {
                return ResourceManager.GetString("ErrorConvertToNumber", resourceCulture);
            }
        }
        
        internal static string ErrorDAConnectionAlreadyOpen {
            get {
                return ResourceManager.GetString("ErrorDAConnectionAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string ErrorDADelete {
            get {
                return ResourceManager.GetString("ErrorDADelete", resourceCulture);
            }
        }
        
        internal static string ErrorDADeleteAll {
            get {
                return ResourceManager.GetString("ErrorDADeleteAll", resourceCulture);
            }
        }
        
        internal static string ErrorDAGetTableStructure {
            get {
                return ResourceManager.GetString("ErrorDAGetTableStructure", resourceCulture);
            }
        }
        
        internal static string ErrorDAInitialise {
            get {
                return ResourceManager.GetString("ErrorDAInitialise", resourceCulture);
            }
        }
        
        internal static string ErrorDAInsert {
            get {
                return ResourceManager.GetString("ErrorDAInsert", resourceCulture);
            }
        }
        
        internal static string ErrorDANoCurrentRecord {
            get {
                return ResourceManager.GetString("ErrorDANoCurrentRecord", resourceCulture);
            }
        }
        
        internal static string ErrorDANoDataSource {
            get {
                return ResourceManager.GetString("ErrorDANoDataSource", resourceCulture);
            }
        }
        
        internal static string ErrorDAOpen {
            get {
                return ResourceManager.GetString("ErrorDAOpen", resourceCulture);
            }
        }
        
        internal static string ErrorDARead {
            get {
                return ResourceManager.GetString("ErrorDARead", resourceCulture);
            }
        }
        
        internal static string ErrorDAUpdate {
            get {
                return ResourceManager.GetString("ErrorDAUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorDAUpdateAll {
            get {
                return ResourceManager.GetString("ErrorDAUpdateAll", resourceCulture);
            }
        }
        
        internal static string ErrorFileNotFound {
            get {
                return ResourceManager.GetString("ErrorFileNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorGeneratedColumns {
            get {
                return ResourceManager.GetString("ErrorGeneratedColumns", resourceCulture);
            }
        }
        
        internal static string ErrorGetData {
            get {
                return ResourceManager.GetString("ErrorGetData", resourceCulture);
            }
        }
        
        internal static string ErrorIn {
            get {
                return ResourceManager.GetString("ErrorIn", resourceCulture);
            }
        }
        
        internal static string ErrorInterpretingAttribute {
            get {
                return ResourceManager.GetString("ErrorInterpretingAttribute", resourceCulture);
            }
        }
        
        internal static string ErrorInterpretingElement {
            get {
                return ResourceManager.GetString("ErrorInterpretingElement", resourceCulture);
            }
        }
        
        internal static string ErrorNullArgument {
            get {
                return ResourceManager.GetString("ErrorNullArgument", resourceCulture);
            }
        }
        
        internal static string ErrorOccurred {
            get {
                return ResourceManager.GetString("ErrorOccurred", resourceCulture);
            }
        }
        
        internal static string ErrorParameterNotFound {
            get {
                return ResourceManager.GetString("ErrorParameterNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorSavingTemplate {
            get {
                return ResourceManager.GetString("ErrorSavingTemplate", resourceCulture);
            }
        }
        
        internal static string ErrorSettingParameter {
            get {
                return ResourceManager.GetString("ErrorSettingParameter", resourceCulture);
            }
        }
        
        internal static string ErrorTemplateNotInitialised {
            get {
                return ResourceManager.GetString("ErrorTemplateNotInitialised", resourceCulture);
            }
        }
        
        internal static string ErrorToPropertySyntax {
            get {
                return ResourceManager.GetString("ErrorToPropertySyntax", resourceCulture);
            }
        }
        
        internal static string ErrorTransformPattern {
            get {
                return ResourceManager.GetString("ErrorTransformPattern", resourceCulture);
            }
        }
        
        internal static string ErrorUnknownKeyFields {
            get {
                return ResourceManager.GetString("ErrorUnknownKeyFields", resourceCulture);
            }
        }
        
        internal static string ErrorWhileProcessingRecord {
            get {
                return ResourceManager.GetString("ErrorWhileProcessingRecord", resourceCulture);
            }
        }
        
        internal static string ErrorZeroDivision {
            get {
                return ResourceManager.GetString("ErrorZeroDivision", resourceCulture);
            }
        }
        
        internal static string GeneratingTags {
            get {
                return ResourceManager.GetString("GeneratingTags", resourceCulture);
            }
        }
        
        internal static string GenerationBase {
            get {
                return ResourceManager.GetString("GenerationBase", resourceCulture);
            }
        }
        
        internal static string IncorrectParameterCount {
            get {
                return ResourceManager.GetString("IncorrectParameterCount", resourceCulture);
            }
        }
        
        internal static string InputStatistics {
            get {
                return ResourceManager.GetString("InputStatistics", resourceCulture);
            }
        }
        
        internal static string Internal {
            get {
                return ResourceManager.GetString("Internal", resourceCulture);
            }
        }
        
        internal static string InvalidArrayReference {
            get {
                return ResourceManager.GetString("InvalidArrayReference", resourceCulture);
            }
        }
        
        internal static string InvalidCondition {
            get {
                return ResourceManager.GetString("InvalidCondition", resourceCulture);
            }
        }
        
        internal static string InvalidExpression {
            get {
                return ResourceManager.GetString("InvalidExpression", resourceCulture);
            }
        }
        
        internal static string InvalidSelectExpressionTableFieldNotDefined {
            get {
                return ResourceManager.GetString("InvalidSelectExpressionTableFieldNotDefined", resourceCulture);
            }
        }
        
        internal static string InvalidSelectExpressionTableNotDefined {
            get {
                return ResourceManager.GetString("InvalidSelectExpressionTableNotDefined", resourceCulture);
            }
        }
        
        internal static string NoKeyDefinedInSection {
            get {
                return ResourceManager.GetString("NoKeyDefinedInSection", resourceCulture);
            }
        }
        
        internal static string NonArray {
            get {
                return ResourceManager.GetString("NonArray", resourceCulture);
            }
        }
        
        internal static string OutputModification {
            get {
                return ResourceManager.GetString("OutputModification", resourceCulture);
            }
        }
        
        internal static string ParameterSet {
            get {
                return ResourceManager.GetString("ParameterSet", resourceCulture);
            }
        }
        
        internal static string ReadingDataBases {
            get {
                return ResourceManager.GetString("ReadingDataBases", resourceCulture);
            }
        }
        
        internal static string ReadingTemplate {
            get {
                return ResourceManager.GetString("ReadingTemplate", resourceCulture);
            }
        }
        
        internal static string RecordAdded {
            get {
                return ResourceManager.GetString("RecordAdded", resourceCulture);
            }
        }
        
        internal static string RecordDeleted {
            get {
                return ResourceManager.GetString("RecordDeleted", resourceCulture);
            }
        }
        
        internal static string RecordStatus {
            get {
                return ResourceManager.GetString("RecordStatus", resourceCulture);
            }
        }
        
        internal static string RecordUpdated {
            get {
                return ResourceManager.GetString("RecordUpdated", resourceCulture);
            }
        }
        
        internal static string StartingTagGen {
            get {
                return ResourceManager.GetString("StartingTagGen", resourceCulture);
            }
        }
        
        internal static string Syntax {
            get {
                return ResourceManager.GetString("Syntax", resourceCulture);
            }
        }
        
        internal static string TagGenFailure {
            get {
                return ResourceManager.GetString("TagGenFailure", resourceCulture);
            }
        }
        
        internal static string TagGenOver {
            get {
                return ResourceManager.GetString("TagGenOver", resourceCulture);
            }
        }
        
        internal static string TagMergeFailure {
            get {
                return ResourceManager.GetString("TagMergeFailure", resourceCulture);
            }
        }
        
        internal static string TagsGenerated {
            get {
                return ResourceManager.GetString("TagsGenerated", resourceCulture);
            }
        }
        
        internal static string TagWriteFailure {
            get {
                return ResourceManager.GetString("TagWriteFailure", resourceCulture);
            }
        }
        
        internal static string TemplateValidated {
            get {
                return ResourceManager.GetString("TemplateValidated", resourceCulture);
            }
        }
        
        internal static string UndefinedVariableReference {
            get {
                return ResourceManager.GetString("UndefinedVariableReference", resourceCulture);
            }
        }
        
        internal static string UpdateMode {
            get {
                return ResourceManager.GetString("UpdateMode", resourceCulture);
            }
        }
        
        internal static string UpdateStatistics {
            get {
                return ResourceManager.GetString("UpdateStatistics", resourceCulture);
            }
        }
        
        internal static string UpdatingDataTable {
            get {
                return ResourceManager.GetString("UpdatingDataTable", resourceCulture);
            }
        }
        
        internal static string UpdatingDataTables {
            get {
                return ResourceManager.GetString("UpdatingDataTables", resourceCulture);
            }
        }
    }
}
