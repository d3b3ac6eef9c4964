/*
 * Strips properties from the stored project XML for the Knowledge reference. PerformUpgrade hands
 * the XmlUpgrader to two helpers. One removes Subscriptions from the reporting point type, and the
 * other removes nine properties from the field definition type. Each removal is a separate
 * RemoveProperty call keyed by reference name, full type name and property name, so no call
 * depends on the result of another.
 */
using System;
using Torleren.Common;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
	/// <summary>
	/// Needs to be run when upgrading from any previous version
	/// to 4.2.4464 (and up).
	/// Upgrades the Vellelia system ready for 4.2.4464.
	/// </summary>
	public class V4_2_4464_RealTimeRemoval : ReferenceUpgrade
	{
		/// <summary>
		/// This is the same string that upgradeReportingPoint builds from "Knowledge" and that
		/// PerformUpgrade passes as the field definition reference.
		/// </summary>
		public override string ReferenceNameBeforeUpgrade
		{
			get
			{
				return "Torleren.Vellelia.Knowledge.Server";
			}
		}

		public override Version ReferenceVersion
		{
			get
			{
				return new Version(4, 2, 4464, 0);
			}
		}

		public override Version FrameworkVersion
		{
			get
			{
				return new Version(4, 2, 3555, 0);
			}
		}

		public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
		{
			// Reference Knowledge
			upgradeReportingPoint("Knowledge", xmlUpgrader);

			// Type Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition
			upgradeFieldDefinition(xmlUpgrader, "Torleren.Vellelia.Knowledge.Server", "Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition");
		}

		/// <summary>
		/// Builds names from a pattern, so "Knowledge" gives the reference
		/// "Torleren.Vellelia.Knowledge.Server" and the type
		/// "Torleren.Vellelia.Knowledge.Server.KnowledgeReportingPoint".
		/// </summary>
		private static void upgradeReportingPoint(string reportingPointName, XmlUpgrader xmlUpgrader)
		{
			// The type pattern uses {0} twice, so the name fills both the namespace part and the
			// class-name prefix.
			string reference = string.Format("Torleren.Vellelia.{0}.Server", reportingPointName);
			string type = string.Format("Torleren.Vellelia.{0}.Server.{0}ReportingPoint", reportingPointName);

			xmlUpgrader.RemoveProperty(reference, type, "Subscriptions");
		}

		private static void upgradeFieldDefinition(XmlUpgrader xmlUpgrader, string reference, string type)
		{
			// The nine property names are passed one at a time, each in its own call with the same
			// reference and type.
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
