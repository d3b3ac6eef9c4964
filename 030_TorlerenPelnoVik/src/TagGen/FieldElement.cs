/*
 * Field element node; Accept calls the visitor's start then end method, with no children visited
 * in between.
 */
namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// &lt;field ...>...&lt;/field>
    /// </summary>
    class FieldElement : Element
    {
        public FieldElement(IParentElement aParent) : base(aParent) { }

        public override void Accept(IVisitor aVisitor)
        {
            aVisitor.StartVisitField(this);
            aVisitor.EndVisitField(this);
        }
    }
}
