/*
 * Declares operations that write planning samples and planning fields, each within a database
 * transaction supplied by the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using Torleren.Common;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;

namespace Torleren.Vellelia.Planning.Server.Helper
{
	public interface ITestPlanningDataManager
	{
		int InsertPlanningSample(IDbTransaction idbTrans, string objectId, DateTime plannedStartDateTime);
		/// <summary>
		/// UpdatePlanningSample reports its outcome as a bool, while UpdatePlanningField returns an
		/// int; both take an audit log handle typed only as object.
		/// </summary>
		bool UpdatePlanningSample(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle);
		int UpdatePlanningField(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle);
	}
}
