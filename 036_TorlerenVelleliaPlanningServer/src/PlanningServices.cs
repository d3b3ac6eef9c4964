/*
 * Exposes planning and record-state operations to service callers. Each public method first calls
 * CheckProjectStatus, then resolves a PlanningReportingPoint by objectId where one is involved,
 * checks its arguments, and runs the actual work through Impersonate for the given session.
 * Queries that are not tied to one object go through PlanningConfiguration.GetRecordStateManager.
 * That call can add the configuration, the manager and the default states the first time it runs.
 */
using System;
using System.Collections;
using System.Globalization;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Common;
using Torleren.Common;

namespace Torleren.Vellelia.Planning.Server
{
   public sealed class PlanningServices : ServicesBase, IPlanningService, IRecordStateService
   {
      /// <summary>
      /// The item lookup and the null check on data run before impersonation, so their failures are
      /// raised outside the session's identity. The conversion to a DataSet happens inside the
      /// delegate.
      /// </summary>
      public void UpdateSampleData(Guid sessionGuid, string objectId, DataSetString data)
      {
         CheckProjectStatus();
         PlanningReportingPoint item = GetItem<PlanningReportingPoint>(objectId);
         ArgumentCheck.IsNotNull(data, "data");
         Impersonate(sessionGuid, delegate
         {
            item.UpdateSampleData(data.ToDataSet());
         });
      }

      #region IRecordStateService Members

      public IDictionary GetRecordStateColors(Guid sessionGuid)
      {
         CheckProjectStatus();
         return Impersonate(sessionGuid, () =>
            PlanningConfiguration.GetRecordStateManager(Project).GetRecordStateColors());
      }

      /// <summary>
      /// setId selects the record within the reporting point. The answer comes from the point's
      /// check against that record's current state.
      /// </summary>
      public bool CanEditRecord(Guid sessionGuid, string objectId, int setId)
      {
         CheckProjectStatus();
         PlanningReportingPoint item = GetItem<PlanningReportingPoint>(objectId);

         return Impersonate(sessionGuid, () =>
            item.CanEditRecordForState(setId));
      }
      
      public MessageDescriptor IsValidForDownload(Guid sessionGuid, string objectId, int setId)
      {
         CheckProjectStatus();
         PlanningReportingPoint item = GetItem<PlanningReportingPoint>(objectId);

         return Impersonate(sessionGuid, () =>
            item.IsValidForDownload(setId));
      }

      /// <summary>
      /// The object is resolved before the arguments are checked, so an unknown objectId fails
      /// before an empty state or a null data argument.
      /// </summary>
      public MessageDescriptor RequestRecordStateChange(Guid sessionGuid, string objectId,
         int setId, string state, MessageDataDescriptor data)
      {
         CheckProjectStatus();
         PlanningReportingPoint item = GetItem<PlanningReportingPoint>(objectId);
         ArgumentCheck.IsNotNullOrEmpty(state, "state");
         ArgumentCheck.IsNotNull(data, "data");

         return Impersonate(sessionGuid, () =>
            item.RequestRecordStateChange(setId, state, data));
      }

      /// <summary>
      /// Returns the names the point reports as valid manual target states for the record.
      /// </summary>
      public string[] GetManualStateTransitions(Guid sessionGuid, string objectId, int setId)
      {
         CheckProjectStatus();
         PlanningReportingPoint item = GetItem<PlanningReportingPoint>(objectId);

         return Impersonate<string[]>(sessionGuid, () => item.GetValidManualStates(setId));
      }

      /// <summary>
      /// A null culture is rejected before impersonation. The localized state names come from the
      /// project's record state manager.
      /// </summary>
      public IDictionary GetLocalizedStates(Guid sessionGuid, CultureInfo cultureInfo)
      {
         CheckProjectStatus();
         ArgumentCheck.IsNotNull(cultureInfo, "cultureInfo");
         Func<IDictionary> func = () => PlanningConfiguration.GetRecordStateManager(Project).GetLocalizedStates(cultureInfo);
         return Impersonate(sessionGuid, func);
      }

      public IDictionary GetStateChangePermissions(Guid sessionGuid)
      {
         CheckProjectStatus();
         Func<IDictionary> func = () => PlanningConfiguration.GetRecordStateManager(Project).GetStateChangePermissions();
         return Impersonate(sessionGuid, func);
      }

      public string[] GetStateNames(Guid sessionGuid)
      {
         CheckProjectStatus();

         return Impersonate<string[]>(sessionGuid, () =>
            PlanningConfiguration.GetRecordStateManager(Project).GetStateNames());
      }

      #endregion
   }
}
