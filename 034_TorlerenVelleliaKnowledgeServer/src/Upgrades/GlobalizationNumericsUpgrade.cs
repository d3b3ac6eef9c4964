using System.Data.Common;

using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server.Upgrade.Globalization;
using Torleren.Vellelia.General.Server.Upgrade;
using Torleren.Vellelia.General.Common;


namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
  /// <summary>
  /// Globalization numeric upgrade of the Knowledge reference.
  /// </summary>
  public class GlobalizationNumericsUpgrade : DataRepository.DataRepositoryContentsUpgrader
  {
    /// <summary>
    /// Update all the sample tables to use the new globalized numerics.
    /// </summary>
    /// <param name="dataRepository">The dataRepository to upgrade</param>
    /// <param name="connection">Existing open connection to the database</param>
    public override void Update(DataRepository dataRepository, DbConnection connection)
    {
      // safe to create the  NumericsUpgradeManager once, as the constructor caches details about the database.
      NumericsUpgradeManager upgradeManager =
        new NumericsUpgradeManager(dataRepository, connection, LegacyCulture);

      // The conversion runs only on the Knowledge reporting point module and its items.
      ModuleDescriptor md = ModuleDescriptor.GetModuleDescriptor(typeof(KnowledgeReportingPoint));
      AllItemsByTypeCollection tagCollection = dataRepository.Project.GetItemsByType(typeof(KnowledgeReportingPoint));
      // With no Knowledge reporting points in the project there are no stored samples to convert,
      // so the upgrade is skipped.
      if (tagCollection.Count > 0)
      {
        upgradeManager.PerformUpgrade(md, tagCollection);
      }
    }
  }
}
