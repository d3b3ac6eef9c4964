using System.Drawing;

namespace Torleren.Common.Gui
{
    /// <summary>
    /// Colors used for rendering the application user interface.
    /// </summary>
    public static class ThemeColors
    {
        /// <summary>
        /// Gets the outside frame color of primary input controls.
        /// </summary>
        public static Color ControlFrame
        {
            // Each property builds a new fully opaque colour on every call; no alpha is given, so
            // alpha is 255.
            get { return Color.FromArgb(124, 124, 148); }
        }

        /// <summary>
        /// Gets the outside frame light color of primary input controls.
        /// </summary>
        public static Color ControlFrameLight
        {
            get { return Color.FromArgb(230, 230, 239); }
        }

        /// <summary>
        /// Gets the upper color point of primary input controls.
        /// </summary>
        public static Color ControlGradient1
        {
            get { return Color.FromArgb(249, 245, 251); }
        }

        /// <summary>
        /// Gets the lower color point of the primary input controls.
        /// </summary>
        public static Color ControlGradient2
        {
            get { return Color.FromArgb(159, 161, 191); }
        }

        /// <summary>
        /// Gets the highlight color of active controls.
        /// </summary>
        public static Color ControlHot
        {
            // ControlHot and Highlight are the same colour.
            get { return Color.FromArgb(255, 238, 194); }
        }

        /// <summary>
        /// Gets the upper fill color of active controls.
        /// </summary>
        public static Color ControlHotGradient1
        {
            get { return Color.FromArgb(255, 246, 204); }
        }

        /// <summary>
        /// Gets the lower fill color of active controls.
        /// </summary>
        public static Color ControlHotGradient2
        {
            get { return Color.FromArgb(255, 216, 158); }
        }

        /// <summary>
        /// Gets the highlight color of clicked controls.
        /// </summary>
        public static Color ControlClick
        {
            get { return Color.FromArgb(254, 213, 138); }
        }

        /// <summary>
        /// Gets the upper fill color of clicked controls.
        /// </summary>
        public static Color ControlClickGradient1
        {
            // The two click gradient stops are the pushed stops swapped: the click fill runs
            // 255,148,76 to 255,209,138 and the pushed fill runs the other way.
            get { return Color.FromArgb(255, 148, 76); }
        }

        /// <summary>
        /// Gets the lower fill color of clicked controls.
        /// </summary>
        public static Color ControlClickGradient2
        {
            get { return Color.FromArgb(255, 209, 138); }
        }

        /// <summary>
        /// Gets the highlight color of depressed controls.
        /// </summary>
        public static Color ControlPushed
        {
            get { return Color.FromArgb(255, 192, 111); }
        }

        /// <summary>
        /// Gets the upper fill color of depressed controls.
        /// </summary>
        public static Color ControlPushedGradient1
        {
            // This equals ControlClickGradient2, and ControlPushedGradient2 equals
            // ControlClickGradient1.
            get { return Color.FromArgb(255, 209, 138); }
        }

        /// <summary>
        /// Gets the lower fill color of depressed controls.
        /// </summary>
        public static Color ControlPushedGradient2
        {
            get { return Color.FromArgb(255, 148, 76); }
        }

        /// <summary>
        /// Gets the color of a highlighted cell.
        /// </summary>
        public static Color Highlight
        {
            get { return Color.FromArgb(255, 238, 194); }
        }
    }
}
