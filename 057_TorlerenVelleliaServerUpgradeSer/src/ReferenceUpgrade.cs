using System;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Server.UpgradeServices
{
	/// <summary>
	/// One upgrade step of a reference assembly's stored project XML: the step runs when a project
	/// saved by an older version of the reference is opened by this version.
	/// </summary>
	public abstract class ReferenceUpgrade
	{
		/// <summary>
		/// Gets the name of the reference whose stored items the step changes.
		/// </summary>
		public abstract string ReferenceNameBeforeUpgrade { get; }

		/// <summary>
		/// Gets the version of the reference that the step brings a project to.
		/// </summary>
		public abstract Version ReferenceVersion { get; }

		/// <summary>
		/// Gets the lowest framework version the step was written for.
		/// </summary>
		public abstract Version FrameworkVersion { get; }

		/// <summary>
		/// Changes the project XML.
		/// </summary>
		public abstract void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages);
	}
}
