using System;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// Provides methods to perform project initialization that cannot be performed while the Modelling Contract is being imported.
	/// </summary>
	/// <remarks>
	/// The project initialization methods will only be called if the Modelling Contract includes a reference to this class.
	/// </remarks>
	public class ReferenceInitializer : Torleren.Vellelia.Framework.ReferenceInitializer
	{
        /// <summary>
        /// Performs any initialization required when the project is first created. 
        /// </summary>
        /// <param name="project">The <see cref="Project">project</see> that the item belongs to.</param>
        public override void OnInstall(Project project)
        {
            base.OnInstall(project);

            // Prevent preload creating shared items.
            if (!UserSettings.UnitTesting)
            {
                PlanningConfiguration.GetStandardItem(project);
            }
        }

        /// <summary>
        /// Performs any initialization required when upgrading an existing project. 
        /// </summary>
        /// <param name="project">The <see cref="Project">project</see> that the item belongs to.</param>
        /// <param name="oldVersion">The version being upgraded from.</param>
        /// <param name="upgradeMessages">Any warning or error information that occurs during the upgrade.</param>
        public override void OnUpgrade(Project project, Version oldVersion, UpgradeMessageCollection upgradeMessages)
        {
            base.OnUpgrade(project, oldVersion, upgradeMessages);
            // On upgrade it runs even under unit testing, so projects created before this
            // configuration existed also get it.
            PlanningConfiguration.GetStandardItem(project);
        }
	}
}
