/*
 * Calculator element node; visitors receive its start and end calls back to back, since it visits
 * no children.
 */
namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// &lt;calculator ...>...&lt;/calculator>
    /// </summary>
    class CalculatorElement : Element
    {
        public CalculatorElement(IParentElement aParent) : base(aParent) { }

        public override void Accept(IVisitor aVisitor)
        {
            aVisitor.StartVisitCalculator(this);
            aVisitor.EndVisitCalculator(this);
        }
    }
}
