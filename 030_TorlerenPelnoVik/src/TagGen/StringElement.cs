/*
 * String element node, which Split, Select, Concat and ToProperty create under an array; visitors
 * get start then end calls.
 */
namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// &lt;string ...>...&lt;/string>
    /// </summary>
    class StringElement : Element
    {
        public StringElement(IParentElement aParent) : base(aParent) { }

        public override void Accept(IVisitor aVisitor)
        {
            aVisitor.StartVisitString(this);
            aVisitor.EndVisitString(this);
        }
    }
}
