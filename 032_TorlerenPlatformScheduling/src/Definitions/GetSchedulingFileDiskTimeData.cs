/*
 * Request for the scheduling file's time on disk, returned in the settable DiskFileTime as a
 * Windows file time, which ToString converts with DateTime.FromFileTimeUtc before printing.
 */
using System;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class GetSchedulingFileDiskTimeData : ActionData
	{
		public GetSchedulingFileDiskTimeData() :
			base(ActionData.ActionType.GetSchedulingFileDiskTime)
		{
		}

		public long DiskFileTime
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			DateTime time = DateTime.FromFileTimeUtc(DiskFileTime);
			sb.Append(", DiskFileTime:");
			sb.Append(time.ToString());

			return sb.ToString();
		}
	}
}
