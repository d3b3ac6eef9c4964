// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Design): compile-only shells.
// The workflow designer host cannot run on Mono; these types only let the product's designers, themes and
// toolbox items compile. Nothing here draws or lays out anything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

namespace System.Workflow.ComponentModel.Design
{
    public enum DesignerVerbGroup { General, View, Edit, Options, Actions, Misc }
    public enum LineAnchor { None, Arrow, ArrowAnchor, Diamond, DiamondAnchor, Round, RoundAnchor, Rectangle, RectangleAnchor, RoundedRectangle, RoundedRectangleAnchor }
    public enum DesignerContentAlignment { Left = 1, Top = 2, Right = 4, Bottom = 8, Center = 16, TopLeft = 3, TopCenter = 18, TopRight = 6, CenterLeft = 17, CenterRight = 20, BottomLeft = 9, BottomCenter = 24, BottomRight = 12, Fill = 32 }

    public class ActivityChangedEventArgs : EventArgs
    {
        public ActivityChangedEventArgs(Activity activity, MemberDescriptor member, object oldValue, object newValue)
        { Activity = activity; Member = member; OldValue = oldValue; NewValue = newValue; }
        public Activity Activity { get; private set; }
        public MemberDescriptor Member { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class ActivityDesignerVerb : DesignerVerb
    {
        public ActivityDesignerVerb(ActivityDesigner designer, DesignerVerbGroup verbGroup, string text, EventHandler invokeHandler) : base(text, invokeHandler) { Group = verbGroup; }
        public DesignerVerbGroup Group { get; private set; }
    }

    public sealed class ActivityDesignerVerbCollection : DesignerVerbCollection
    {
        public ActivityDesignerVerbCollection() { }
        public ActivityDesignerVerbCollection(IEnumerable<ActivityDesignerVerb> verbs) { foreach (var v in verbs) Add(v); }
    }

    public class HitTestInfo { }

    public class DesignerView
    {
        public ActivityDesigner AssociatedDesigner { get; protected set; }
    }

    public class ActivityDesignerPaintEventArgs : EventArgs
    {
        public Graphics Graphics { get; private set; }
        public Rectangle ClipRectangle { get; private set; }
        public ActivityDesignerTheme DesignerTheme { get; private set; }
        public AmbientTheme AmbientTheme { get; private set; }
    }

    public class ActivityDesignerLayoutEventArgs : EventArgs
    {
        public Graphics Graphics { get; private set; }
        public ActivityDesignerTheme DesignerTheme { get; private set; }
        public AmbientTheme AmbientTheme { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ActivityDesignerThemeAttribute : Attribute
    {
        public ActivityDesignerThemeAttribute(Type designerThemeType) { DesignerThemeType = designerThemeType; }
        public Type DesignerThemeType { get; private set; }
    }

    public class WorkflowTheme { }

    public abstract class DesignerTheme
    {
        protected DesignerTheme(WorkflowTheme theme) { ContainingTheme = theme; }
        public WorkflowTheme ContainingTheme { get; private set; }
    }

    public class AmbientTheme : DesignerTheme
    {
        public AmbientTheme(WorkflowTheme theme) : base(theme) { }
        public virtual Size Margin { get { return new Size(10, 10); } }
    }

    public class ActivityDesignerTheme : DesignerTheme
    {
        /// <summary>
        /// Both pens stay black whatever ForeColor, BorderColor or BorderStyle is set to, unlike
        /// Workflow Foundation 3, where the theme builds them from those properties.
        /// </summary>
        readonly Pen borderPen = new Pen(Color.Black), foregroundPen = new Pen(Color.Black);
        public ActivityDesignerTheme(WorkflowTheme theme) : base(theme) { }
        public virtual Color ForeColor { get; set; }
        public virtual Color BorderColor { get; set; }
        public virtual DashStyle BorderStyle { get; set; }
        public virtual Color BackColorStart { get; set; }
        public virtual Color BackColorEnd { get; set; }
        public virtual LinearGradientMode BackgroundStyle { get; set; }
        public Pen BorderPen { get { return borderPen; } }
        public Pen ForegroundPen { get { return foregroundPen; } }
    }

    public class CompositeDesignerTheme : ActivityDesignerTheme
    {
        public CompositeDesignerTheme(WorkflowTheme theme) : base(theme) { }
        public virtual bool ShowDropShadow { get; set; }
        public virtual Size ConnectorSize { get { return new Size(20, 20); } }
        public virtual LineAnchor ConnectorStartCap { get; set; }
        public virtual LineAnchor ConnectorEndCap { get; set; }
        public virtual string WatermarkImagePath { get; set; }
        public virtual DesignerContentAlignment WatermarkAlignment { get; set; }
    }

    public class ActivityDesigner : IDesigner
    {
        public Activity Activity { get; private set; }
        public IComponent Component { get { return Activity; } }
        /// <summary>
        /// Always null in this stub, unlike Workflow Foundation 3, which gives the designer's theme
        /// from the current workflow theme.
        /// </summary>
        public ActivityDesignerTheme DesignerTheme { get { return null; } }
        public virtual Rectangle Bounds { get { return Rectangle.Empty; } }
        public virtual string Text { get; protected set; }
        protected virtual Rectangle ImageRectangle { get { return Rectangle.Empty; } }
        protected virtual Rectangle TextRectangle { get { return Rectangle.Empty; } }
        protected virtual bool ShowSmartTag { get { return false; } }
        protected virtual ActivityDesignerVerbCollection Verbs { get { return new ActivityDesignerVerbCollection(); } }
        DesignerVerbCollection IDesigner.Verbs { get { return Verbs; } }
        void IDesigner.Initialize(IComponent component) { Initialize((Activity)component); }
        public void DoDefaultAction() { }
        public void Dispose() { }
        protected virtual void Initialize(Activity activity) { Activity = activity; }
        protected virtual void PreFilterProperties(IDictionary properties) { }
        protected virtual void PreFilterAttributes(IDictionary attributes) { }
        protected virtual void OnActivityChanged(ActivityChangedEventArgs e) { }
        protected virtual void OnPaint(ActivityDesignerPaintEventArgs e) { }
        protected virtual Size OnLayoutSize(ActivityDesignerLayoutEventArgs e) { return Size.Empty; }
        protected virtual bool IsSupportedActivityType(Type activityType) { return true; }
    }

    public abstract class CompositeActivityDesigner : ActivityDesigner
    {
        public virtual bool Expanded { get; set; }
        public virtual bool CanExpandCollapse { get { return true; } }
        /// <summary>
        /// Always a new empty collection in this stub, unlike Workflow Foundation 3, which gives
        /// the designers of the contained activities.
        /// </summary>
        public virtual ReadOnlyCollection<ActivityDesigner> ContainedDesigners { get { return new List<ActivityDesigner>().AsReadOnly(); } }
        public virtual bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert) { return true; }
        public virtual bool CanRemoveActivities(ReadOnlyCollection<Activity> activitiesToRemove) { return true; }
        public virtual bool CanMoveActivities(HitTestInfo moveLocation, ReadOnlyCollection<Activity> activitiesToMove) { return true; }
    }

    public abstract class StructuredCompositeActivityDesigner : CompositeActivityDesigner
    {
        public DesignerView ActiveView { get; set; }
        protected virtual void OnViewChanged(DesignerView view) { }
    }

    public class SequentialActivityDesigner : StructuredCompositeActivityDesigner
    {
        protected virtual Rectangle[] GetConnectors() { return new Rectangle[0]; }
        protected void DrawConnectors(Graphics graphics, Pen pen, Point[] points, LineAnchor startCap, LineAnchor endCap) { }
        public virtual string HelpText { get; set; }
    }

    public class SequentialWorkflowRootDesigner : SequentialActivityDesigner
    {
        readonly SequentialWorkflowHeaderFooter header = new SequentialWorkflowHeaderFooter();
        protected SequentialWorkflowHeaderFooter Header { get { return header; } }
    }

    public class SequentialWorkflowHeaderFooter
    {
        public virtual string Text { get; set; }
    }

    [Serializable]
    public class ActivityToolboxItem : ToolboxItem
    {
        public ActivityToolboxItem() { }
        public ActivityToolboxItem(Type type) : base(type) { }
        protected ActivityToolboxItem(SerializationInfo info, StreamingContext context) { Deserialize(info, context); }
    }
}
