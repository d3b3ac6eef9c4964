/*
 * Request to write one named field of a named resource with a string value; all three are fixed at
 * construction, unlike GetResourcePropertyData, where FieldValue is the settable result. ToString
 * labels the resource as EquipmentName.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class SetResourcePropertyData : ActionData
	{
		public SetResourcePropertyData(string resourceName, string fieldName, string fieldValue) :
			base(ActionData.ActionType.SetResourceProperty)
		{
			ResourceName = resourceName;
			FieldName = fieldName;
			FieldValue = fieldValue;
		}

		public string ResourceName
		{
			get;
			private set;
		}

		public string FieldName
		{
			get;
			private set;
		}

		public string FieldValue
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", EquipmentName:");
			sb.Append(ResourceName);

			sb.Append(", FieldName:");
			sb.Append(FieldName);

			sb.Append(", FieldValue:");
			sb.Append(FieldValue);

			return sb.ToString();
		}
	}
}
