using System.Text;
using System.Collections.ObjectModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Drawing;
using System.Workflow.ComponentModel.Compiler;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Permissions;
using System.Drawing.Design;
using WA = System.Workflow.ComponentModel;
using WAD = System.Workflow.ComponentModel.Design;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    #region FolderContentsIteratorDesigner
    /// <summary>
    /// Defines a designer for FolderContentsIteratorActivity.
    /// </summary>
    public class FolderContentsIteratorDesigner : WAD.SequentialActivityDesigner
    {
        #region Public Methods
        /// <summary>
        /// Initialises the activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            // Set the help text.
            HelpText = AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.HelpText");
        }

        /// <summary>
        /// Called when [paint].
        /// </summary>
        /// <param name="e">The <see cref="System.Workflow.ComponentModel.Design.ActivityDesignerPaintEventArgs"/> instance containing the event data.</param>
        protected override void OnPaint(WA.Design.ActivityDesignerPaintEventArgs e)
        {
            // The base painting goes first so the arrow is drawn on top of the standard designer.
            base.OnPaint(e);

            // Make sure the activity is expanded.
            if (Expanded == true)
            {
                // Check whether we have the expected theme.
                WAD.CompositeDesignerTheme theme = e.DesignerTheme as WAD.CompositeDesignerTheme;
                // Without a composite theme there is no ConnectorSize or ForegroundPen, so no
                // arrow is drawn.
                if (theme == null)
                {
                    return;
                }

                // Grab our coordinates.
                Rectangle bounds = this.Bounds;
                Rectangle textRect = TextRectangle;
                Rectangle imageRect = ImageRectangle;
                Point connectorCenter;

                // Compute the arrow's "center point" from which we'll form
                // our line segments.
                if (imageRect.IsEmpty == false)
                {
                    // The arrow ends half a margin left of the image, at its vertical middle.
                    connectorCenter = new Point(imageRect.Left - e.AmbientTheme.Margin.Width / 2,
                                                imageRect.Top + imageRect.Height / 2);
                }
                else if (textRect.IsEmpty == false)
                {
                    // If there is no image, the text rectangle anchors the arrow end the same way.
                    connectorCenter = new Point(textRect.Left - e.AmbientTheme.Margin.Width / 2,
                                                textRect.Top + textRect.Height / 2);
                }
                else
                {
                    // If there is neither image nor text, the end falls near the top centre of the
                    // bounds, shifted left and down by half a margin.
                    connectorCenter =
                            new Point(bounds.Left + bounds.Width / 2 -
                                      e.AmbientTheme.Margin.Width / 2, bounds.Top + e.AmbientTheme.Margin.Height / 2);
                }

                // We'll assume we're running left-to-right and form our arrow:
                // 
                //  +---------+
                //  | 1>.     | <-- we're the activity header
                //  |  `____2 |
                //  |   3   | | <-- EmbeddedDesigner's background
                //  |     . | |
                //  |     4 |_|
                //  |         | <-- because we're expanded, we have a
                //  |         |     child activity below us.

                System.Drawing.Point[] points = new System.Drawing.Point[4];

                // "1" from the diagram above.
                points[0].X = bounds.Left + bounds.Width / 2;
                // Points 1 and 2 share a height a third of a connector above the bottom, matching
                // the trimmed last connector in GetConnectors.
                points[0].Y = bounds.Bottom - theme.ConnectorSize.Height / 3;

                // "2" from the diagram above.
                points[1].X = bounds.Left + theme.ConnectorSize.Width / 3;
                points[1].Y = bounds.Bottom - theme.ConnectorSize.Height / 3;

                // "3" form the diagram above.
                points[2].X = bounds.Left + theme.ConnectorSize.Width / 3;
                points[2].Y = connectorCenter.Y;

                // "4" from the diagram above.
                points[3].X = connectorCenter.X;
                points[3].Y = connectorCenter.Y;

                // Paint the horizontal line with an arrow on the end.
                DrawConnectors(e.Graphics, theme.ForegroundPen, points, LineAnchor.None, LineAnchor.ArrowAnchor);

                // Paint the vertical line that extends to the bottom of the
                // activity (such that it appears to be embedded even though
                // there is an implicit connector between the two).
                DrawConnectors(e.Graphics, theme.ForegroundPen,
                               new[] { points[0], new Point(bounds.Left + bounds.Width / 2, bounds.Bottom) },
                               LineAnchor.None, LineAnchor.None);
            }
        }

        /// <summary>
        /// Gets the connectors.
        /// </summary>
        /// <returns>The connectors</returns>
        protected override Rectangle[] GetConnectors()
        {
            // Rectangles from the base are changed in place before being returned.
            Rectangle[] rectangles = base.GetConnectors();

            WAD.CompositeDesignerTheme theme = this.DesignerTheme as WAD.CompositeDesignerTheme;

            // If there is no composite theme, the cast gives null and theme.ConnectorSize throws
            // whenever the view is expanded and connectors exist.
            if (Expanded == true && rectangles.GetLength(0) > 0)
            {
                // Row shift the end so that the line isn't wider than it needs to be.
                // This looks much better when there is many levels of iterators.
                rectangles[rectangles.GetLength(0) - 1].Height -=
                        theme.ConnectorSize.Height / 3;
            }          
            return rectangles;
        }

        /// <summary>
        /// Layouts the size.
        /// </summary>
        /// <param name="e">The <see cref="System.Workflow.ComponentModel.Design.ActivityDesignerLayoutEventArgs"/> to use for layout.</param>
        /// <returns>A System.Drawing.Size object specifying the new size of the activity.</returns>
        protected override System.Drawing.Size OnLayoutSize(WAD.ActivityDesignerLayoutEventArgs e)
        {
            Size result = base.OnLayoutSize(e);
            WAD.CompositeDesignerTheme theme = e.DesignerTheme as WAD.CompositeDesignerTheme;

            // If we're expanded, we have to leave space for our arrow to "wrap around"
            // to the left-hand side of the designer.

            if (theme != null && Expanded) // DCS-3049: Need to check that theme is not null
            {
                // Two connector widths of extra width and one connector height of extra height
                // give room for the wrap-around arrow; for example, a 20x10 connector adds 40 to
                // the width and 10 to the height.
                result.Width += 2 * theme.ConnectorSize.Width;
                result.Height += theme.ConnectorSize.Height;
            }

            return result;
        }

        /// <summary>
        /// Determines whether this instance can insert activities the specified activities at the given insert location.
        /// </summary>
        /// <param name="insertLocation">The insert location.</param>
        /// <param name="activitiesToInsert">The activities to insert.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can insert activities; otherwise, <c>false</c>.
        /// </returns>        
        public override bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert)
        {
            // DCS-4713: The iteration activities may only contain one child activity.
            if ((this == this.ActiveView.AssociatedDesigner) && (this.ContainedDesigners.Count > 0))
            {
                // The top-level view with one child already accepts no more, because this iterator
                // holds a single child activity.
                return false;
            }

            return base.CanInsertActivities(insertLocation, activitiesToInsert);
        }
        #endregion
    }
    #endregion
}
