/*
 * Serves as the workflow designer for DataViewIteratorActivity. It draws a loop-back arrow around
 * the body and reserves layout room for it. It shows only the input properties that match the
 * activity's InputType. Changing InputType fires OnActivityChanged, which refreshes the type
 * descriptor so the property grid calls PreFilterProperties again and re-hides the fields.
 * OnPaint, OnLayoutSize and GetConnectors all work from the theme's ConnectorSize, so the loop
 * geometry has to stay consistent across all three.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    [ActivityDesignerTheme(typeof(DataViewIteratorDesignerTheme))]
    public class DataViewIteratorDesigner : SequentialActivityDesigner
    {
        /// <summary>
        /// Maps a property name to the InputType value under which that property is browsable. Two
        /// names map to DataSet, so InputDataSet and InputTableName appear together.
        /// </summary>
        private Dictionary<string, IOType> nameToIOTypeMapping = new Dictionary<string, IOType>(2);

        public DataViewIteratorDesigner()
            : base()
        {
            setupNameToIOTypeMapping();
        }

        private void setupNameToIOTypeMapping()
        {
            // Keys are the dependency properties' Name strings because PreFilterProperties matches
            // them against PropertyDescriptor.Name.
            nameToIOTypeMapping.Add(DataViewIteratorActivity.InputDataSetProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(DataViewIteratorActivity.InputTableNameProperty.Name, IOType.DataSet);
            nameToIOTypeMapping.Add(DataViewIteratorActivity.InputDataViewProperty.Name, IOType.DataView);
        }

        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);

            // if InputType is change then refresh the Designer.
            if (e.Member != null && e.Member.Name == DataViewIteratorActivity.InputTypeProperty.Name)
            {
                // Clears the cached descriptors so the property grid asks again and
                // PreFilterProperties recomputes which input properties are visible.
                TypeDescriptor.Refresh(e.Activity);
            }
        }

        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            // An empty argument array means the resource string is used without format
            // substitution.
            this.HelpText = AssemblyResources.GetString("IterationActivities.DataViewIteratorActivity.HelpText", new object[0]);
        }

        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            if (Activity != null && Activity is DataViewIteratorActivity)
            {
                DataViewIteratorActivity dataviewIteratorActivity = Activity as DataViewIteratorActivity;
                // Copies the keys first because entries are replaced inside the loop, and changing
                // a dictionary while enumerating its own Keys would throw.
                ArrayList propertyNames = new ArrayList(properties.Keys);
                foreach (object key in propertyNames)
                {
                    object property = properties[key];
                    PropertyDescriptor propertyDescriptor = property as PropertyDescriptor;
                    if (nameToIOTypeMapping.ContainsKey(propertyDescriptor.Name))
                    {
                        // For example, InputType DataView makes InputDataView browsable and wraps
                        // InputDataSet and InputTableName with Browsable(false), while unmapped
                        // properties are left as they are.
                        bool visible = (dataviewIteratorActivity.InputType == nameToIOTypeMapping[propertyDescriptor.Name]);
                        // Replaces the descriptor with a copy that carries the new
                        // BrowsableAttribute, which hides or shows the property without removing
                        // it.
                        properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propertyDescriptor, new BrowsableAttribute(visible));
                    }
                }
            }
        }

        protected override void OnPaint(ActivityDesignerPaintEventArgs ea)
        {
            base.OnPaint(ea);

            if (this.Expanded)
            {
                CompositeDesignerTheme compositeTheme = ea.DesignerTheme as CompositeDesignerTheme;
                if (compositeTheme == null)
                {
                    return;
                }

                Rectangle shapeBounds = this.Bounds;
                Rectangle textBounds = this.TextRectangle;
                Rectangle imageBounds = this.ImageRectangle;
                Point point;

                if (!imageBounds.IsEmpty)
                {
                    // Anchors the arrow tip half a margin left of the header image, vertically
                    // centred on it, with the text and then the shape top as fallbacks.
                    point = new Point(imageBounds.Left - ea.AmbientTheme.Margin.Width / 2, imageBounds.Top + (imageBounds.Height / 2));
                }
                else if (!textBounds.IsEmpty)
                {
                    point = new Point(textBounds.Left - (ea.AmbientTheme.Margin.Width / 2), textBounds.Top + (textBounds.Height / 2));
                }
                else
                {
                    point = new Point(shapeBounds.Left + (shapeBounds.Width / 2) - (ea.AmbientTheme.Margin.Width / 2), shapeBounds.Top + (ea.AmbientTheme.Margin.Height / 2));
                }

                // Create the connector points
                Point[] points = new Point[4];
                // Connector from parent Activity
                points[0].X = shapeBounds.Left + (shapeBounds.Width / 2);
                // Starts the loop a third of the connector height above the bottom edge. With
                // Bottom 300 and ConnectorSize 20x20, integer division gives y 294.
                points[0].Y = shapeBounds.Bottom - (compositeTheme.ConnectorSize.Height / 3);

                // Connector 1
                points[1].X = shapeBounds.Left + (compositeTheme.ConnectorSize.Width / 3);
                // Turns along the bottom toward a point a third of the connector width in from the
                // left edge, for example x 6 when Left is 0.
                points[1].Y = shapeBounds.Bottom - (compositeTheme.ConnectorSize.Height / 3);

                // Connector 2
                points[2].X = shapeBounds.Left + (compositeTheme.ConnectorSize.Width / 3);
                // Rises on the left side up to the height of the anchor point found above.
                points[2].Y = point.Y;

                // Connector 3
                points[3].X = point.X;
                points[3].Y = point.Y;

                // Draws the three-segment path with an arrow only at its end, so the arrow points
                // into the header.
                DrawConnectors(ea.Graphics, compositeTheme.ForegroundPen, points, LineAnchor.None, LineAnchor.ArrowAnchor);
                // Joins the raised loop start back down to the bottom centre of the shape, closing
                // the small gap left by the one-third offset.
                DrawConnectors(ea.Graphics, compositeTheme.ForegroundPen, new Point[] { points[0], new Point(shapeBounds.Left + shapeBounds.Width / 2, shapeBounds.Bottom) }, LineAnchor.None, LineAnchor.None);
            }
        }

        protected override Rectangle[] GetConnectors()
        {
            Rectangle[] connectors = base.GetConnectors();
            CompositeDesignerTheme compositeTheme = this.DesignerTheme as CompositeDesignerTheme;
            if (this.Expanded)
            {
                if (connectors.GetLength(0) > 0)
                {
                    // Adjust the connector at the top
                    connectors[connectors.GetLength(0) - 1].Height = connectors[connectors.GetLength(0) - 1].Height - (compositeTheme.ConnectorSize.Height / 3);
                }
            }
            return connectors;
        }

        protected override Size OnLayoutSize(ActivityDesignerLayoutEventArgs e)
        {
            Size ret = base.OnLayoutSize(e);

            CompositeDesignerTheme compositeTheme = e.DesignerTheme as CompositeDesignerTheme;
            if (compositeTheme != null)
            {
                if (this.Expanded)
                {
                    // Adds two connector widths so the loop drawn inside the left edge has room
                    // next to the children.
                    ret.Width = ret.Width + (2 * compositeTheme.ConnectorSize.Width);
                    // Adds one connector height below the children for the horizontal run of the
                    // loop.
                    ret.Height = ret.Height + compositeTheme.ConnectorSize.Height;
                }
            }
            return ret;
        }
        
        public override bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert)
        {
            // When this designer is the one shown in the active view and already holds a child,
            // nothing more can be dropped in, so the body keeps a single direct activity there. In
            // every other case the base class decides.
            if (this == this.ActiveView.AssociatedDesigner)
            {
                if (this.ContainedDesigners.Count > 0)
                    return false;
            }
            return base.CanInsertActivities(insertLocation, activitiesToInsert);
        }
    }

    /// <summary>
    /// Sets the iterator's visual style, with an arrow end cap matching the loop connector, a solid
    /// two-pixel border and a diagonal gradient from WhiteSmoke to SteelBlue.
    /// </summary>
    internal sealed class DataViewIteratorDesignerTheme : CompositeDesignerTheme
    {
        public DataViewIteratorDesignerTheme(WorkflowTheme theme)
            : base(theme)
        {
            this.ShowDropShadow = false;
            this.ConnectorStartCap = LineAnchor.None;
            this.ConnectorEndCap = LineAnchor.ArrowAnchor;
            this.ForeColor = Color.Black;
            this.BorderColor = ColorTranslator.FromHtml("#8C8E8C");
            BorderPen.Width = 2.0f;
            BorderStyle = DashStyle.Solid;
            this.BackgroundStyle = LinearGradientMode.BackwardDiagonal;
            this.BackColorStart = Color.WhiteSmoke;
            this.BackColorEnd = Color.SteelBlue;
        }
    }
}
