/*
 * Upgrades stored numeric data of planning reporting points during repository contents upgrades.
 * Update builds a NumericsUpgradeManager from the repository, the connection and LegacyCulture. It
 * then gets the module descriptor for PlanningReportingPoint and the project's items of that type.
 */
using System.Data.Common;

using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Upgrade.Globalization;

namespace Torleren.Vellelia.Planning.Server.Upgrades
{
   public class GlobalizationNumericsUpgrade : DataRepository.DataRepositoryContentsUpgrader
   {
      public override void Update(Torleren.Vellelia.General.Server.DataRepository dataRepository, DbConnection connection)
      {
         var generator =
               new NumericsUpgradeManager(dataRepository, connection, LegacyCulture);

         ModuleDescriptor moduleDescriptor =
            ModuleDescriptor.GetModuleDescriptor( typeof( PlanningReportingPoint ) );

         var reportingPoints = dataRepository.Project.GetItemsByType( typeof( PlanningReportingPoint ) );
         // With zero reporting points, PerformUpgrade is not called at all, and the manager is
         // created but left unused.
         if ( reportingPoints.Count > 0 )
         {
            generator.PerformUpgrade( moduleDescriptor, reportingPoints );
         }
      }
   }
}
