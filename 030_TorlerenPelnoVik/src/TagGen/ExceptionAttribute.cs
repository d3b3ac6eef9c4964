/*
 * Holds one string constant, InputRow, whose value matches its name.
 */
namespace Torleren.PelnoVik.TagGen
{
    internal struct ExceptionAttribute
    {
        public const string InputRow = "InputRow";
    }

}
