namespace Torleren.Vellelia.Controls
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Values run from lightest to darkest, numbered 0 to 3. Reordering any of these enums changes
    /// the integer behind stored values.
    /// </summary>
    public enum ColorBrightness : int { Lighter, Light, Dark, Darker };

    /// <summary>
    /// Enumeration for Dashboard control border styles
    /// </summary>
    public enum DashboardBorderStyle : int { None, Square, RoundEdge, Ellipse, GradientSquare, GradientRoundEdge, GradientEllipse };

    /// <summary>
    /// Enumeration for Dashboard control background styles
    /// </summary>
    public enum BackgroundStyleSetting : int { Gradient, Solid }
}
