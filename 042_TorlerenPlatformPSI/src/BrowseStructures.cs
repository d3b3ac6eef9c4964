using System;
using Torleren.Platform.Transport;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.CodeDom.Compiler;

namespace Torleren.Platform.PSI {
    /// <summary>
    /// Represents a handle for a tag browse session
    /// </summary>
    public struct TagBrowseHandle {
        /// <summary>
        /// A bad handle value
        /// </summary>
        public static readonly Int64 BadHandle = -1;
    }

    /// <summary>
    /// Static helpers and sentinel index values shared by the code that pages through a tag browse
    /// session.
    /// </summary>
    public struct TagBrowseSession {
        /// <summary>
        /// Does ScanNext return value represent a non-critical error
        /// i.e. this is not the live record
        /// </summary>
        /// <param name="error">ScanNext return value</param>
        /// <returns></returns>
        public static bool TagBrowsingErrorNonCritical(TagBrowseError error)
        {
            // Non-critical results still leave the session usable: the caller may retry on
            // Pending, stop on ReadPastTheLast or LastBatch, or move forward after
            // ReadBeforeTheFirst. Any other code is treated as a real failure.
            switch (error)
            {
                case TagBrowseError.NoError:
                case TagBrowseError.ReadBeforeTheFirst:
                case TagBrowseError.ReadPastTheLast:
                case TagBrowseError.Pending:
                case TagBrowseError.LastBatch:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Represents an invalid record count for the browsing session
        /// </summary>
        public static readonly int InvalidRecordCount = -1;
        /// <summary>
        /// Represents the session before it's been started
        /// </summary>
        public static readonly int InitIndex = -1;
        /// <summary>
        /// Represents the index of the first tag of a list which has been initialized
        /// </summary>
        public static readonly int FirstIndex = 0;
    }

    /// <summary>
    /// A struct to hold the names of the the browsing fields
    /// </summary>
    public struct TagBrowseField {
        /// <summary>
        /// The name of the Cluster Containing the tag
        /// </summary>
        public const string Cluster = "cluster";

        /// <summary>
        /// The name of the Iodevice Containing the tag
        /// </summary>
        public const string Iodev = "iodev";

        /// <summary>
        /// The name of the Tag name field
        /// </summary>
        public const string TagName = "tag";

        /// <summary>
        /// The name of the Address field
        /// </summary>
        public const string Address = "addr";

        /// <summary>
        /// The name of the Type field
        /// </summary>
        public const string Type = "type";

        /// <summary>
        /// The name of the Bitwidth for the given tag
        /// </summary><remarks>
        /// Used in combination with Tag Type to determine bool values.
        /// Any integer type with a BitWidth of 1 is a basic bool. i.e. no subfields
        /// Word and Dword long types with a bit width 1 and 16, 32, 64 respectively are bool arrays that have 'N' subfields
        /// as per their width.
        /// </remarks>
        public const string BitWidth = "bit_width";

        /// <summary>
        /// The name of the Raw Value associated with the zero scale
        /// </summary>
        public const string RawZero = "raw_zero";

        /// <summary>
        /// The name of the Raw Value associated with the full scale
        /// </summary>
        public const string RawFull = "raw_full";

        /// <summary>
        /// The name of the Engineering value associated with the zero scale
        /// </summary>
        public const string EngZero = "eng_zero";

        /// <summary>
        /// The name of the Engineering value associated with the full scale
        /// </summary>
        public const string EngFull = "eng_full";

        /// <summary>
        /// The name of the Engineering Units
        /// </summary>
        public const string EngUnits = "eng_units";

        /// <summary>
        /// The name of the Format
        /// </summary>
        public const string Format = "format";

        /// <summary>
        /// The name of the Deadband
        /// </summary>
        public const string Deadband = "deadband";

        /// <summary>
        /// The name of the Comment
        /// </summary>
        public const string Comment = "comment";

        /// <summary>
        /// The name of the Logging system
        /// </summary>
        public const string LogUnit = "log_unit";

        /// <summary>
        /// The name of the Networking system
        /// </summary>
        public const string NetUnit = "net_unit";

        /// <summary>
        /// The name of the Equipment Field
        /// </summary>
        public const string Equipment = "equipment";

        /// <summary>
        /// The name of the Item Reference
        /// </summary>
        public const string Item = "item";

        /// <summary>
        /// The name of the Override mode
        /// </summary>
        public const string OvrMode = "ovr_mode";

        /// <summary>
        /// The name of the Control Mode
        /// </summary>
        public const string CtrlMode = "ctrl_mode";

        /// <summary>
        /// The name of the Numer of SubComponents
        /// </summary>
        public const string NumSubs = "num_subs";

        /// <summary>
        /// The name of the Value Field
        /// </summary>
        public const string Value = "value";

        /// <summary>
        /// The name of the Field
        /// </summary>
        public const string Field = "field";

        /// <summary>
        /// The name of the Override
        /// </summary>
        public const string Override = "override";

        /// <summary>
        /// The name of the Validitiy field
        /// </summary>
        public const string Valid = "valid";

        /// <summary>
        /// The name of the Status field
        /// </summary>
        public const string Status = "status";

        /// <summary>
        /// Quickdraw fullname field
        /// </summary>
        public const string FullName = "fullname";

        /// <summary>
        /// The name of the Array size field
        /// </summary>
        public const string ArrSize = "arr_size";

        /// <summary>
        /// The name of the Scaled type field
        /// </summary>
        public const string ScaledType = "scaled_type";

        /// <summary>
        /// The name of the Historian field
        /// </summary>
        public const string Historian = "historian";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom1 = "custom1";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom2 = "custom2";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom3 = "custom3";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom4 = "custom4";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom5 = "custom5";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom6 = "custom6";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom7 = "custom7";

        /// <summary>
        /// Name of a custom field, user defined field name mapping must be echoed back to client in tag browse entry
        /// </summary>
        public const string Custom8 = "custom8";

        /// <summary>
        /// A dictionary of valid field names and their corresponding TagBrowseField values
        /// </summary>
        public static readonly Dictionary<string, TagBrowseFieldId> IdLookup =
                                           new Dictionary<string, TagBrowseFieldId>(StringComparer.InvariantCultureIgnoreCase) {
            {Address,TagBrowseFieldId.Address},
            {ArrSize,TagBrowseFieldId.ArrSize},
            {Cluster,TagBrowseFieldId.Cluster},
            {Comment, TagBrowseFieldId.Comment},
            {CtrlMode, TagBrowseFieldId.CtrlMode},
            {Deadband, TagBrowseFieldId.Deadband},
            {EngFull, TagBrowseFieldId.EngFull},
            {EngUnits, TagBrowseFieldId.EngUnits},
            {EngZero, TagBrowseFieldId.EngZero},
            {Equipment, TagBrowseFieldId.Equipment},
            {Item, TagBrowseFieldId.Item},
            {Field, TagBrowseFieldId.Field},
            {Format, TagBrowseFieldId.Format},
            {FullName, TagBrowseFieldId.FullName},
            {Historian, TagBrowseFieldId.Historian},
            {Iodev, TagBrowseFieldId.Iodev},
            {LogUnit, TagBrowseFieldId.LogUnit},
            {NetUnit, TagBrowseFieldId.NetUnit},
            {NumSubs, TagBrowseFieldId.NumSubs},
            {Override, TagBrowseFieldId.Override},
            {OvrMode, TagBrowseFieldId.OvrMode},
            {RawFull, TagBrowseFieldId.RawFull},
            {RawZero, TagBrowseFieldId.RawZero},
            {ScaledType, TagBrowseFieldId.ScaledType},
            {Status, TagBrowseFieldId.Status},
            {TagName, TagBrowseFieldId.TagName},
            {Type, TagBrowseFieldId.Type},
            {Valid, TagBrowseFieldId.Valid},
            {Value, TagBrowseFieldId.Value},
            {Custom1, TagBrowseFieldId.Custom1},
            {Custom2, TagBrowseFieldId.Custom2},
            {Custom3, TagBrowseFieldId.Custom3},
            {Custom4, TagBrowseFieldId.Custom4},
            {Custom5, TagBrowseFieldId.Custom5},
            {Custom6, TagBrowseFieldId.Custom6},
            {Custom7, TagBrowseFieldId.Custom7},
            {Custom8, TagBrowseFieldId.Custom8},
            {BitWidth, TagBrowseFieldId.BitWidth},
        };

        /// <summary>
        /// List of valid field names
        /// </summary>
        public static readonly List<string> Names = new List<string>(){
            Cluster,
            Iodev,
            TagName,
            Address,
            Type,
            RawZero,
            RawFull,
            EngZero,
            EngFull,
            EngUnits,
            Format,
            Deadband,
            Comment,
            LogUnit,
            NetUnit,
            Equipment,
            Item,
            OvrMode,
            CtrlMode,
            NumSubs,
            Value,
            Field,
            Override,
            Valid,
            Status,
            FullName,
            ArrSize,
            ScaledType,
            Historian,
            Custom1,
            Custom2,
            Custom3,
            Custom4,
            Custom5,
            Custom6,
            Custom7,
            Custom8,
            BitWidth,
        };

        /// <summary>
        /// A list of Fields which are statically allocated to a specific tag
        /// and are NOT calculated based on book tag or element state and thus can avoid using reader/writer locks
        /// </summary>
        public static readonly List<string> StringFields = new List<string>(){
            Cluster,
            Iodev,
            TagName,
            Address,
            EngUnits,
            Comment,
            Equipment,
            Item,
            FullName,
            Historian,
            Custom1,
            Custom2,
            Custom3,
            Custom4,
            Custom5,
            Custom6,
            Custom7,
            Custom8
        };

        /// <summary>
        /// A list of field IDs which do not correspond to the book tag or element,
        /// and thus are dynamic based on the state of the element
        /// </summary>
        public static readonly List<TagBrowseFieldId> DynamicFieldIds = new List<TagBrowseFieldId>() {
                TagBrowseFieldId.OvrMode,
                TagBrowseFieldId.CtrlMode,
                TagBrowseFieldId.NumSubs,
                TagBrowseFieldId.Value,
                TagBrowseFieldId.Field,
                TagBrowseFieldId.Override,
                TagBrowseFieldId.Valid,
                TagBrowseFieldId.Status
        };

        /// <summary>
        /// The regular expression equivalent of Names
        /// </summary>
        public static readonly String NamesForRegex = String.Join("|", Names);
    }

    /// <summary>
    /// Sort direction letters, written after a colon in a sort order string, for example "tag:a" or
    /// "cluster:d".
    /// </summary>
    public struct SortNotation {
        public const string Ascending = "a";
        public const string Descending = "d";
        /// <summary>
        /// Used inside a regex character class, so the '|' also becomes a literal member of that
        /// class. Only the group letter after the colon matters to the parser.
        /// </summary>
        public static readonly String SortForRegex = Ascending + '|' + Descending;
    }

    /// <summary>
    /// A struct to hold the names of the boolean operators
    /// </summary>
    public struct Operator {
        /// <summary>
        /// Operator representing an open-bracket '('
        /// </summary>
        public const string OpenBr = "(";

        /// <summary>
        /// Operator representing an close-bracket ')'
        /// </summary>
        public const string CloseBr = ")";

        /// <summary>
        /// The boolean operator 'and'
        /// </summary>
        public const string And = "and";

        /// <summary>
        /// The boolean operator 'or'
        /// </summary>
        public const string Or = "or";

        /// <summary>
        /// The unary operator 'not'
        /// </summary>
        public const string Not = "not";

        /// <summary>
        /// The comparison operator 'equals'
        /// </summary>
        public const string Eq = "=";

        /// <summary>
        /// The comparison operator 'no equals'
        /// </summary>
        public const string Neq = "<>";

        /// <summary>
        /// The comparison operator 'less than'
        /// </summary>
        public const string Lt = "<";

        /// <summary>
        /// The comparison operator 'less than or equal to'
        /// </summary>
        public const string Leq = "<=";

        /// <summary>
        /// The comparison operator 'greater than'
        /// </summary>
        public const string Gt = ">";

        /// <summary>
        /// The comparison operator 'greater than or equal to'
        /// </summary>
        public const string Geq = ">=";

        /// <summary>
        /// The list of valid operator names
        /// </summary>
        public static readonly IList<string> ComparisonOps = new List<string>(){
            Eq,
            Neq,
            Lt,
            Leq,
            Gt,
            Geq,
        };

        /// <summary>
        /// The list of valid operator names
        /// </summary>
        public static readonly IList<string> LogicalOps = new List<string>(){
            And,
            Or,
            Not,
        };

        /// <summary>
        /// List of valid operator names applicable to string comparison
        /// </summary>
        public static readonly IList<string> StringComparisonOps = new List<string>() {
          Eq,
          Neq
        };

        /// <summary>
        /// The regular expression equivalent of LogicalOps
        /// </summary>
        public static readonly String LogicalOpsForRegex = String.Join("|", Operator.LogicalOps.Reverse().ToArray());

        /// <summary>
        /// The regular expression equivalent of ComparisonOps
        /// </summary>
        public static readonly String ComparisonOpsForRegex = @"\<\>|\<=|\>=|=|\<|\>";

        /// <summary>
        /// Regular expression to verify if the filter has any comparison operator
        /// </summary>
        public static Regex comparisonRegex = new Regex(Operator.ComparisonOpsForRegex, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// The numeric values follow the order of the names; GetPrecedence, not these values,
        /// decides the binding order.
        /// </summary>
        public enum LogicalOp
        {
            AND = 0,
            OR = 1,
            NOT = 2
        };

        /// <summary>
        /// Tells an expression parser how to group equal-precedence operators: left for "and"/"or",
        /// right for the prefix "not".
        /// </summary>
        public enum Associativity
        {
            Left = 0,
            Right = 1
        };

        /// <summary>
        /// Function to retrieve the precedence of any boolean operator
        /// </summary>
        /// <param name="op">the operator to determine precedence for</param>
        /// <returns>The precedence of the boolean operator as an integer. Higher precedence is better</returns>
        public static int GetPrecedence(string op) {
            // Comparison operators and brackets fall through to 0, below every logical operator,
            // so a precedence-based parser never pops them as logical operators.
            switch (op) {
                case Operator.Not:
                    return 3;

                case Operator.And:
                    return 2;

                case Operator.Or:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Function to retrieve the associativity of a specific boolean operator
        /// </summary>
        /// <param name="op">The operator to determine associativity for</param>
        /// <returns>Associativity enum Left or Right</returns>
        public static Operator.Associativity GetAssociativity(string op) {
            // Unknown tokens default to Left, which is the same result as "and" and "or".
            switch (op) {
                case Operator.Not:
                    return Operator.Associativity.Right;

                case Operator.And:
                case Operator.Or:
                    return Operator.Associativity.Left;

                default:
                    return Operator.Associativity.Left;
            }
        }

        /// <summary>
        /// Retrieves the Operator enumeration type corresponding to the specified canonical operator name
        /// </summary>
        /// <param name="op">the canonical operator name</param>
        /// <returns>Operator enumeration type</returns>
        public static Operator.LogicalOp GetOp(string op) {
            // Any unrecognised string maps to AND. Callers must pass one of the canonical names;
            // otherwise a typo is silently treated as a conjunction.
            switch (op) {
                case Operator.Not:
                    return Operator.LogicalOp.NOT;

                case Operator.And:
                    return Operator.LogicalOp.AND;

                case Operator.Or:
                    return Operator.LogicalOp.OR;

                default:
                    return Operator.LogicalOp.AND;
            }
        }

        /// <summary>
        /// Function to retrieve the number of arguments for a boolean operator
        /// </summary>
        /// <param name="op">the operator to query</param>
        /// <returns>the number of arguments for the operator</returns>
        public static int GetNumArgs(Operator.LogicalOp op) {
            // The argument count tells an evaluator how many operands to pop for each operator: 2
            // for and/or, 1 for not.
            switch (op) {
                case Operator.LogicalOp.AND:
                case Operator.LogicalOp.OR:
                    return 2;

                case Operator.LogicalOp.NOT:
                    return 1;

                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Struct to hold a list of regular expression strings
    /// </summary>
    public struct ReString {
        /// <summary>
        /// A regular expression to determine if the requested field is a valid Field
        /// </summary>
        private static string filtersRegexStr = String.Concat(@"(?<obr>\()|(?<cbr>\))|(?<fld>", TagBrowseField.NamesForRegex, @")\s*(?=[\>\<=])|(?<cmp>", Operator.ComparisonOpsForRegex, @")|(?<log>", Operator.LogicalOpsForRegex, @")\b|(?<val>""[^""]*""|[^\s\(\)]+)|(?<nbs>\s*)");

        /// <summary>
        /// Alternation order matters: a field name only matches when it is followed by a comparison
        /// character. Comparisons are listed longest first, so "&lt;=" is not split into "&lt;" and
        /// "=". Quoted values may contain spaces, and the empty "nbs" group absorbs whitespace.
        /// </summary>
        public static Regex filtersRegex = new Regex(filtersRegexStr, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Onother helper regex for processing of field routines
        /// </summary>
        private static string fieldsRegexStr = String.Concat(@"(?<fld>", TagBrowseField.NamesForRegex, ")");
        /// <summary>
        /// The pattern is unanchored, so it also matches field names that appear inside longer
        /// words.
        /// </summary>
        public static Regex fieldsRegex = new Regex(fieldsRegexStr, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Helper regex used for sort order processing
        /// </summary>
        private static string sortOrderRegexStr = String.Concat(@"(?<fld>", TagBrowseField.NamesForRegex, @")\s*(?=:)|(?<srt>(?<=:\s*)[", SortNotation.SortForRegex, @"])|(?<nbs>\s*)");
        /// <summary>
        /// "fld" needs a following ':' and "srt" needs a preceding ':'. A direction letter is
        /// therefore accepted only right after a field and its colon, for example "tag : d".
        /// </summary>
        public static Regex sortOrderRegex = new Regex(sortOrderRegexStr, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Helper dictionary for translation of torleren filter string to .NET filter string
        /// Currently supported are escaping '.' or '*'
        /// Refer to HelpFile for more information
        /// </summary>
        public static Dictionary<string, string> TorlerenRegExSubs = new Dictionary<string, string> { 
          {".", @"\."}, 
          {"*", @".*"} 
        };
    }
}
