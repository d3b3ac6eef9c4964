/*
 * Request to read one named field of a named resource, with FieldName as the fixed input and
 * FieldValue as the settable output.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class GetResourcePropertyData : ActionData
	{
		public GetResourcePropertyData(string resourceName, string fieldName) :
			base(ActionData.ActionType.GetResourceProperty)
		{
			ResourceName = resourceName;
			FieldName = fieldName;
			// FieldValue starts as an empty string rather than null, so ToString prints nothing
			// after "FieldValue:" when no value was filled in.
			FieldValue = "";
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
			set;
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
