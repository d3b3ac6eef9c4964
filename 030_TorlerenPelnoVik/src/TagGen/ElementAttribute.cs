/*
 * Holds element attribute names as string constants; each value is its constant's name in lower
 * case, such as Name giving "name".
 */
namespace Torleren.PelnoVik.TagGen
{
    internal struct ElementAttribute
    {
        public const string Name    = "name";
        public const string File    = "file";
        public const string Load    = "load";
        public const string Key     = "key";
        public const string Filter  = "filter";
        public const string Initial = "initial";
        public const string Desc    = "desc";
        public const string Hash    = "hash";
    }
}
