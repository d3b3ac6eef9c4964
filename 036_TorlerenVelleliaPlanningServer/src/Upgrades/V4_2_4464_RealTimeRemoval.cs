/*
 * Upgrade step for project XML that refers to this assembly: it strips nine stored runtime
 * properties from ProductFieldDefinition items. The three read-only properties return fixed
 * values: the reference name, version 4.2.4464.0 and framework version 4.2.3555.0. PerformUpgrade
 * passes the reference and type names to a helper that removes each property by name.
 */
using System;
using Torleren.Vellelia.Server.UpgradeServices;

namespace Torleren.Vellelia.Planning.Server.Upgrades
{
    /// <summary>
    /// Remove Real Time attributes values
    /// </summary>
    public class V4_2_4464_RealTimeRemoval : ReferenceUpgrade
    {
        public override string ReferenceNameBeforeUpgrade
        {
            get { return "Torleren.Vellelia.Planning.Server"; }
        }

        public override Version ReferenceVersion
        {
            get { return new Version(4, 2, 4464, 0); }
        }

        public override Version FrameworkVersion
        {
            get { return new Version(4, 2, 3555, 0); }
        }

        public override void PerformUpgrade(XmlUpgrader xmlUpgrader, Torleren.Common.UpgradeServices.UpgradeMessageCollection upgradeMessages)
        {
            upgradeFieldDefinition(xmlUpgrader,
                "Torleren.Vellelia.Planning.Server",
                "Torleren.Vellelia.Planning.Server.ProductFieldDefinition");
        }

        /// <summary>
        /// The reference and type are parameters, so the same removal list can be applied to any
        /// type name that is passed in.
        /// </summary>
        static void upgradeFieldDefinition(XmlUpgrader xmlUpgrader, string reference, string type)
        {
            // One RemoveProperty call is made for each of the nine property names, in the order
            // listed.
            xmlUpgrader.RemoveProperty(reference, type, "CurrentValue");
            xmlUpgrader.RemoveProperty(reference, type, "ExpressionResult");
            xmlUpgrader.RemoveProperty(reference, type, "DeltaSample");
            xmlUpgrader.RemoveProperty(reference, type, "ExpressionExpressionCompileAction");
            xmlUpgrader.RemoveProperty(reference, type, "ExpressionExpressionText");
            xmlUpgrader.RemoveProperty(reference, type, "ExpressionSubscriptions");
            xmlUpgrader.RemoveProperty(reference, type, "InventoryLastSample");
            xmlUpgrader.RemoveProperty(reference, type, "LastSampleProcessed");
            xmlUpgrader.RemoveProperty(reference, type, "LastState");
        }
    }
}
