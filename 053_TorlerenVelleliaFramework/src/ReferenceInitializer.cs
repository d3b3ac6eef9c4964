using System;
using System.Xml;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// Sets up a reference assembly in a project: on install into a new project, and on upgrade
	/// of a project saved by an older version.
	/// </summary>
	public class ReferenceInitializer
	{
		public virtual void OnInstall(Project project)
		{
		}

		public virtual void OnUpgrade(Project project, Version oldVersion, UpgradeMessageCollection upgradeMessages)
		{
		}
	}
}
