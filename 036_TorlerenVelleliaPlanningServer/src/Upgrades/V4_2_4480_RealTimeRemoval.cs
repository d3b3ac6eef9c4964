/*
 * Upgrades projects saved against the Planning server reference at version 4.2.4480, which
 * requires framework 4.2.3568. It passes the old property name and the new one to the shared
 * expression converter, once for each field definition type that carries the property.
 */
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Server.UpgradeServices;

namespace Torleren.Vellelia.Planning.Server.Upgrades
{
	public class V4_2_4480_RealTimeRemoval : ReferenceUpgrade
	{
		public override string ReferenceNameBeforeUpgrade
		{
			get { return "Torleren.Vellelia.Planning.Server"; }
		}

		public override System.Version ReferenceVersion
		{
			get { return new System.Version(4, 2, 4480, 0); }
		}

		public override System.Version FrameworkVersion
		{
			get { return new System.Version(4, 2, 3568, 0); }        
		}

		public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
		{
			General.Server.Upgrade.OldExpressionConverter.PerformUpgrade(xmlUpgrader, upgradeMessages,
				ReferenceNameBeforeUpgrade,
				"Torleren.Vellelia.Planning.Server.PlanningFieldDefinition",
				"AllowValuesExpression",
				"AllowedValuesFunction");
			
			// This repeats the same conversion for ProductFieldDefinition, because its saved items
			// are named by a different full type name than planning field definitions.
			General.Server.Upgrade.OldExpressionConverter.PerformUpgrade(xmlUpgrader, upgradeMessages,
				ReferenceNameBeforeUpgrade,
				"Torleren.Vellelia.Planning.Server.ProductFieldDefinition",
				"AllowValuesExpression",
				"AllowedValuesFunction");
		}
	}
}
