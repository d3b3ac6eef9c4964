namespace Torleren.Vellelia.Knowledge.Server
{
	using System;
	using Torleren.Vellelia.Framework;
	using Torleren.Vellelia.Server;
	using Torleren.Common.UpgradeServices;
	using Torleren.Vellelia.General.Common;

	/// <summary>
	/// Configures the product references.
	/// </summary>
	public class ReferenceInitializer : Framework.ReferenceInitializer
	{
		/// <summary>
		/// Called when [install].
		/// </summary>
		/// <param name="project">The project.</param>
		public override void OnInstall(Framework.Project project)
		{
			// Base install runs first so framework references exist before the standard item is
			// created.
			base.OnInstall(project);

            // Skipped under unit testing on install only, so tests do not create the standard
            // configuration item.
            if (!UserSettings.UnitTesting)
            {
                // Create an knowledge configuration object which can be used as a standard item.
                KnowledgeConfiguration.GetStandardItem(project);
            }
		}

		/// <summary>
		/// Called when [upgrade].
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="oldVersion">The old version.</param>
		/// <param name="upgradeMessages">The upgrade messages.</param>
		public override void OnUpgrade(Framework.Project project, Version oldVersion, UpgradeMessageCollection upgradeMessages)
		{
			// Unlike install, this always runs, so projects upgraded from older versions also get
			// the standard knowledge configuration item.
			base.OnUpgrade(project, oldVersion, upgradeMessages);

            // Create an knowledge configuration object which can be used as a standard item.
            KnowledgeConfiguration.GetStandardItem(project);
		}
	}
}
