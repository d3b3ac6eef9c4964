/*
 * Provides the design-time surface for the Plant2Business workflow root. It accepts every activity
 * type the base designer accepts except the state-machine types, and it changes the header and
 * help text to match the view being shown. It also makes the IntegrationGuid property read-only in
 * the property grid, and it applies a theme with a watermark, arrowed connectors and a transparent
 * background.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities
{

    [ActivityDesignerThemeAttribute(typeof(Plant2BusinessActivityDesignerTheme))]
    public class Plant2BusinessActivityDesigner : SequentialWorkflowRootDesigner
    {
        /// <summary>
        /// Property names matched against PropertyDescriptor.Name in PreFilterProperties, and shown
        /// read-only there.
        /// </summary>
        private static List<string> readOnlyProperties = new List<string> { "IntegrationGuid" };

        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
            this.HelpText = "Drop Activities to create a Sequential Workflow";
            Header.Text = "Vellelia Plant2Business Workflow";
        }

        /// <summary>
        /// Rejects SetStateActivity, StateActivity, StateInitializationActivity,
        /// StateFinalizationActivity and any type derived from them. Every other type is accepted
        /// or rejected by the base designer.
        /// </summary>
        protected override bool IsSupportedActivityType(Type activityType)
        {
            return !typeof(SetStateActivity).IsAssignableFrom(activityType) &&
                   !typeof(StateActivity).IsAssignableFrom(activityType) &&
                   !typeof(StateInitializationActivity).IsAssignableFrom(activityType) &&
                   !typeof(StateFinalizationActivity).IsAssignableFrom(activityType) && base.IsSupportedActivityType(activityType);
        }

        /// <summary>
        /// Fault, event, compensation and cancellation handler views each get their own title and
        /// empty help text, and every other view restores the text set in Initialize. When there is
        /// no active view or associated designer, the current text is kept.
        /// </summary>
        protected override void OnViewChanged(DesignerView view)
        {
            base.OnViewChanged(view);
            ActivityDesigner selectedDesigner = (this.ActiveView != null) ? this.ActiveView.AssociatedDesigner : null;

            if (selectedDesigner != null)
            {
                if (selectedDesigner.Activity is FaultHandlersActivity)
                {
                    Header.Text = "Workflow Exceptions";
                    this.HelpText = string.Empty;
                }
                else
                {
                    if (selectedDesigner.Activity is EventHandlersActivity)
                    {
                        Header.Text = "Workflow Events";
                        this.HelpText = string.Empty;
                    }
                    else
                    {
                        if (selectedDesigner.Activity is CompensationHandlerActivity)
                        {
                            Header.Text = "Workflow Compensations";
                            this.HelpText = string.Empty;
                        }
                        else
                        {
                            if (selectedDesigner.Activity is CancellationHandlerActivity)
                            {
                                Header.Text = "Workflow Cancellation";
                                this.HelpText = string.Empty;
                            }
                            else
                            {
                                Header.Text = "Vellelia Plant2Business Workflow";
                                this.HelpText = "Drop Activities to create a Sequential Workflow";
                            }
                        }
                    }
                }
            }
        }
        
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            Plant2BusinessActivity activity = (Activity as Plant2BusinessActivity);
            if (activity != null)
            {
                // read-only the properties
                ArrayList propertyNames = new ArrayList(properties.Keys);
                foreach (object key in propertyNames)
                {
                    PropertyDescriptor propertyDescriptor = properties[key] as PropertyDescriptor;
                    if (readOnlyProperties.Contains(propertyDescriptor.Name))
                    {
                        // The descriptor is swapped for a copy carrying ReadOnlyAttribute(true),
                        // so IntegrationGuid is still shown in the grid but cannot be edited
                        // there.
                        properties[key] = TypeDescriptor.CreateProperty(activity.GetType(), propertyDescriptor, new ReadOnlyAttribute(true));
                    }
                }
            }
        }
    }

    internal sealed class Plant2BusinessActivityDesignerTheme : CompositeDesignerTheme
    {
        public Plant2BusinessActivityDesignerTheme(WorkflowTheme theme)
            : base(theme)
        {
            this.WatermarkImagePath = "System.Workflow.Activities.ActivityDesignerResources.SequentialWorkflowDesigner";
            this.WatermarkAlignment = DesignerContentAlignment.BottomRight;
            this.ShowDropShadow = true;
            this.ConnectorStartCap = LineAnchor.None;
            this.ConnectorEndCap = LineAnchor.ArrowAnchor;
            this.ForeColor = Color.FromArgb(255, 0, 0, 0);
            this.BorderColor = Color.FromArgb(255, 73, 119, 180);
            this.BorderStyle = DashStyle.Solid;
            // A start and end back colour with zero alpha give the designer a fully transparent
            // background.
            this.BackColorStart = Color.FromArgb(0, 0, 0, 0);
            this.BackColorEnd = Color.FromArgb(0, 0, 0, 0);
        }
    }
}
