/*
 * Declares a delegate type that takes a name and returns an Element.
 */
namespace Torleren.PelnoVik.TagGen
{
    internal delegate Element ElementLookupMethod(string aName);
}
