/*
 * Lists the needle shapes: straight, arrow and Bezier arrow.
 */
namespace Torleren.Vellelia.Controls
{
    public enum NeedleType { Straight, Arrow, BezierArrow };
}
