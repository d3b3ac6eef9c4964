/*
 * Request to delete a state, identified by resource name, state name and DR mode together; all
 * three are fixed at construction and echoed by ToString in that order.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class DeleteStateData : ActionData
	{
		public DeleteStateData(string resource, string state, int drMode) :
			base(ActionData.ActionType.DeleteState)
		{
			Resource = resource;
			State = state;
			DRMode = drMode;
		}

		public string Resource
		{
			get;
			private set;
		}

		public string State
		{
			get;
			private set;
		}

		public int DRMode
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", Equipment:");
			sb.Append(Resource);

			sb.Append(", State:");
			sb.Append(State);

			sb.Append(", DRMode:");
			sb.Append(DRMode);

			return sb.ToString();
		}
	}
}
