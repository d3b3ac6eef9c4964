/*
 * Holds string constants for column property names, each value spelled exactly like its constant's
 * name.
 */
namespace Torleren.PelnoVik.TagGen
{
    internal struct ColumnProperty
    {
        public const string ValuePattern = "ValuePattern";
        public const string LoadFlag     = "LoadFlag";
        public const string KeyFlag      = "KeyFlag";
        public const string Value        = "Value";
    }
}
