/*
 * Holds eight distinct three-letter string constants, named for brackets, fields, operators,
 * values, spaces and sorting.
 */
namespace Torleren.Platform.PSI
{
    public struct ReGroup
    {
        /// <summary>
        /// As consts these are copied into compiled callers, so a changed value needs those callers
        /// rebuilt.
        /// </summary>
        public const string OpenBracket = "obr";
        public const string CloseBracket = "cbr";
        public const string Field = "fld";
        public const string CompareOp = "cmp";
        public const string LogicalOp = "log";
        public const string Value = "val";
        public const string Space = "nbs";
        public const string Sort = "srt";
    }
}
