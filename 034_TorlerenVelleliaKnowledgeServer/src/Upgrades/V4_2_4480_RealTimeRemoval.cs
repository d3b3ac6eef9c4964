/*
 * Upgrade step for the Knowledge server reference that passes KnowledgeFieldDefinition items to
 * OldExpressionConverter, naming the property AllowValuesExpression and the property
 * AllowedValuesFunction. The overridden properties give the reference name before upgrade and the
 * reference and framework versions this step is tied to.
 */
using System;
using Torleren.Vellelia.General.Server.Upgrade;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
    public class V4_2_4480_RealTimeRemoval : ReferenceUpgrade
    {
        public override string ReferenceNameBeforeUpgrade
        {
            get { return "Torleren.Vellelia.Knowledge.Server"; }
        }

        public override Version ReferenceVersion
        {
            get { return new Version(4, 2, 4480, 0); }
        }

        public override Version FrameworkVersion
        {
            get { return new Version(4, 2, 3568, 0); }
        }
        
        /// <summary>
        /// The pre-upgrade reference name is passed so the converter works on items stored under
        /// that reference.
        /// </summary>
        public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
            // Upgrade AllowedValuesExpression
            OldExpressionConverter.PerformUpgrade(
                xmlUpgrader,
                upgradeMessages,
                ReferenceNameBeforeUpgrade,
                "Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition",
                "AllowValuesExpression",
                "AllowedValuesFunction");
        }
    }
}
