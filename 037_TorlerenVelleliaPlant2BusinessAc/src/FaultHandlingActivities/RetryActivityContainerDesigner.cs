using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	/// <summary>
	/// Custom designer for the RetryActivityContainer
	/// </summary>
	[ActivityDesignerThemeAttribute(typeof(RetryActivityContainerDesignerTheme))]
	public class RetryActivityContainerDesigner : SequentialActivityDesigner
	{

		/// <summary>
		/// Whether or not the container can be expanded / collapsed.
		/// </summary>
		public override bool CanExpandCollapse
		{
			get
			{
				// The container is always shown expanded; the user cannot collapse it.
				return false;
			}
		}

		/// <summary>
		/// Whether or not the container is expanded.
		/// </summary>
		public override bool Expanded
		{
			get
			{
				return base.Expanded;
			}

			set
			{
				base.Expanded = value;
			}
		}

		/// <summary>
		/// A boolean indicating that a smart tag border can be shown.
		/// </summary>
		protected override bool ShowSmartTag
		{
			get { return false; }
		}

		/// <summary>
		/// The designer verbs.
		/// </summary>
		protected override ActivityDesignerVerbCollection Verbs
		{
			get
			{
				ActivityDesignerVerbCollection activityDesignerVerbs = new ActivityDesignerVerbCollection();
				foreach (ActivityDesignerVerb activityDesignerVerb in base.Verbs)
				{
					// Only verbs in the Options group are kept. View, Edit and Actions verbs are
					// hidden, and verbs in any other group pass through unchanged.
					switch (activityDesignerVerb.Group)
					{
						case DesignerVerbGroup.View:
							continue;

						case DesignerVerbGroup.Edit:
							continue;

						case DesignerVerbGroup.Options:
							break;
						case DesignerVerbGroup.Actions:
							continue;
					}
					activityDesignerVerbs.Add(activityDesignerVerb);
				}
				return activityDesignerVerbs;
			}
		}

		/// <summary>
		/// The rectangle used to draw images.
		/// </summary>
		protected override Rectangle ImageRectangle
		{
			// An empty rectangle means the container draws neither an icon nor a caption.
			get { return Rectangle.Empty; }
		}

		/// <summary>
		/// The rectangle used to draw text.
		/// </summary>
		protected override Rectangle TextRectangle
		{
			get { return Rectangle.Empty; }
		}

		/// <summary>
		/// PreFilterProperties
		/// </summary>
		/// <param name="properties">The dictionary in which all public properties of the component are stored.</param>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			// Initialize retry properties
			if ((Activity != null) && (Activity is RetryActivityContainerActivity))
			{
				ArrayList propertyList = new ArrayList(properties.Keys);
				foreach (object key in propertyList)
				{
					object value = properties[key];
					PropertyDescriptor propertyDescriptor = value as PropertyDescriptor;
					// Name and Description are shown read-only so they cannot be edited in the
					// property grid. Every other property is left as it is.
					if (propertyDescriptor.Name == "Name" || propertyDescriptor.Name == "Description")
					{
						properties[key] = TypeDescriptor.CreateProperty(Activity.GetType(), propertyDescriptor, new ReadOnlyAttribute(true));
					}
				}
			}
		}

		/// <summary>
		/// Initializes this designer.
		/// </summary>
		/// <param name="activity">The activity being designed</param>
		protected override void Initialize(Activity activity)
		{
			base.Initialize(activity);
		}


		/// <summary>
		/// Override for the CanInsertActivity method.
		/// </summary>
		/// <param name="insertLocation">The insert location</param>
		/// <param name="activitiesToInsert">The activities to insert</param>
		/// <returns>Always true</returns>
		public override bool CanInsertActivities(HitTestInfo insertLocation, System.Collections.ObjectModel.ReadOnlyCollection<Activity> activitiesToInsert)
		{
			// Any child activity may be inserted, removed or moved; no rule is placed on the
			// contents.
			return true;
		}

		/// <summary>
		/// Override for the CanRemoveActivities method.
		/// </summary>
		/// <param name="activitiesToRemove">The activities to remove</param>
		/// <returns>Always true</returns>
		public override bool CanRemoveActivities(System.Collections.ObjectModel.ReadOnlyCollection<Activity> activitiesToRemove)
		{
			return true;
		}

		/// <summary>
		/// Override for the CanMoveActivities method.
		/// </summary>
		/// <param name="moveLocation">The move location</param>
		/// <param name="activitiesToMove">The activities to move</param>
		/// <returns>Always true</returns>
		public override bool CanMoveActivities(HitTestInfo moveLocation, System.Collections.ObjectModel.ReadOnlyCollection<Activity> activitiesToMove)
		{
			return true;
		}
	}
}
