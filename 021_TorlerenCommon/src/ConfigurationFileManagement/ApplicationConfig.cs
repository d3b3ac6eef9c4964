using System;
using System.Configuration;
using System.Security;

namespace Torleren.Common.ConfigurationFileManagement
{
	/// <summary>
	/// Represents an application configuration, such as Torleren.exe or Alarm.exe.
	/// </summary>
	public sealed class ApplicationConfig : OptionsManager
	{
		#region Fields

		// fields to hold the sections
		private readonly AppSettingsSection appSettings;
		private readonly HistoricalServicesSection historicalServices;
		private readonly SecuritySection security;
		private readonly UpgradeSection upgrade;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor to load (and create) an application configuration.
		/// </summary>
		public ApplicationConfig() : this(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
		{
		}

		/// <summary>
		/// Constructor to load (and create) an application configuration.
		/// </summary>
		/// <param name="configFileName">The name of the configuration file.</param>
		public ApplicationConfig(string configFileName) : base(configFileName, OptionsType.Application)
		{
			// Each section is handed this manager, so all four sections read and write one
			// configuration file.
			appSettings = new AppSettingsSection(this);
			historicalServices = new HistoricalServicesSection(this);
			security = new SecuritySection(this);
			upgrade = new UpgradeSection(this);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the appSettings in the configuration file.
		/// </summary>
		public AppSettingsSection AppSettings
		{
			get { return appSettings; }
		}

		/// <summary>
		/// Gets the historicalServices in the configuration file.
		/// </summary>
		public HistoricalServicesSection HistoricalServices
		{
			get { return historicalServices; }
		}

		/// <summary>
		/// Gets the security settings in the configuration file.
		/// </summary>
		public SecuritySection Security
		{
			get { return security; }
		}

		/// <summary>
		/// Gets the upgrade settings in the configuration file.
		/// </summary>
		public UpgradeSection Upgrade
		{
			get { return upgrade; }
		}

		#endregion
	}
}
