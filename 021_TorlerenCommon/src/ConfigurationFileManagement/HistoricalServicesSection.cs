using System;

namespace Torleren.Common.ConfigurationFileManagement
{
	/// <summary>
	/// Provides access to the options of the HistoricalServices section of a configuration file.
	/// </summary>
	public sealed class HistoricalServicesSection : DictionaryOptionsSection
	{
		/// <summary>
		/// The name of the setting which specifies the starting offset applied to peek timestamps.
		/// </summary>
		private const string startOffsetKeyName = "StartOffset";

		/// <summary>
		/// The name of the setting which specifies the maximum duration of data retained in cache in the client-side
		/// historical source infrastructure.
		/// </summary>
		private const string cacheDurationKeyName = "CacheDuration";

		/// <summary>
		/// The name of the setting which specifies the times between successive checks to see if any new data is now available
		/// to be displayed on the client.
		/// </summary>
		private const string autoUpdatePeriodKeyName = "AutoUpdatePeriod";
		
		/// <summary>
		/// The name of the setting which specifies the offset applied to query timestamps during the auto update system.
		/// </summary>
		private const string autoUpdateOffsetKeyName = "AutoUpdateOffset";

		/// <summary>
		/// The name of the setting which specifies if client auto update is by default enabled on historical tag source connector streams.
		/// </summary>
		private const string enableAutoUpdateConnectorStreamsKeyName = "EnableAutoUpdateConnectorStreams";

		/// <summary>
		/// Gets the default value for the client-side historical source infrastructure's start offset.
		/// </summary>
		public static readonly TimeSpan DefaultStartOffset = TimeSpan.Zero;

		/// <summary>
		/// Gets the default value for the maximum duration of data retained in cache in the client-side
		/// historical source infrastructure.
		/// </summary>
		public static readonly TimeSpan DefaultCacheDuration = TimeSpan.FromHours(2.0);

		/// <summary>
		/// Gets the default value for the times between successive checks to see if any new data is now available
		/// to be displayed on the client.
		/// </summary>
		public static readonly TimeSpan DefaultAutoUpdatePeriod = TimeSpan.FromSeconds(10.0);

		/// <summary>
		/// Gets the default value for the timespan which is the offset applied to query timestamps during the auto update system.
		/// </summary>
		public static readonly TimeSpan DefaultAutoUpdateOffset = TimeSpan.FromSeconds(10.0);

		/// <summary>
		/// Gets the default value indicating whether auto update is enabled on historical connector streams.
		/// </summary>
		public static readonly bool DefaultEnableAutoUpdateConnectorStreams = false;

		/// <summary>
		/// Constructs a new instance of the <see cref="HistoricalServicesSection"/> within a given application configuration.
		/// </summary>
		/// <param name="applicationConfig">The application configuration.</param>
		public HistoricalServicesSection(ApplicationConfig applicationConfig)
			: base(applicationConfig, "historicalServices", "add", "key", "value")
		{
			// Do nothing
		}

		/// <summary>
		/// The starting offset applied to peek timestamps.  The default value is stored in <see cref="DefaultStartOffset"/>.
		/// </summary>
		public TimeSpan StartOffset
		{
			get
			{
				// Read through the base class, so an absent setting returns DefaultStartOffset;
				// negative offsets are not rejected.
				return this.GetTimeSpanValue(startOffsetKeyName, DefaultStartOffset);
			}
			set
			{
				this.SetValue(startOffsetKeyName, value);
			}
		}

		/// <summary>
		/// The maximum duration of data retained in cache.  The default value is stored in <see cref="DefaultCacheDuration"/>.  The
		/// specified value cannot be less than <see cref="TimeSpan.Zero"/>.
		/// </summary>
		public TimeSpan CacheDuration
		{
			get
			{
				return this.GetTimeSpanValue(cacheDurationKeyName, DefaultCacheDuration);
			}
			set
			{
				// Zero is allowed, while a negative duration is rejected before anything is
				// written.
				ArgumentCheck.GreaterOrEqual(value, TimeSpan.Zero, "value");

				this.SetValue(cacheDurationKeyName, value);
			}
		}

		/// <summary>
		/// The times between successive checks to see if any new data is now available to be displayed on the client.  The default value is
		/// stored in <see cref="DefaultAutoUpdatePeriod"/>. The specified value must be longer than <see cref="TimeSpan.Zero"/>.
		/// </summary>
		public TimeSpan AutoUpdatePeriod
		{
			get
			{
				return this.GetTimeSpanValue(autoUpdatePeriodKeyName, DefaultAutoUpdatePeriod);
			}
			set
			{
				// Zero is rejected as well as negative values, so the period is always strictly
				// positive when set through this property.
				ArgumentCheck.Greater(value, TimeSpan.Zero, "value");

				this.SetValue(autoUpdatePeriodKeyName, value);
			}
		}

		/// <summary>
		/// The offset applied to query timestamps during the auto update system.  The default value is stored in <see cref="DefaultAutoUpdateOffset"/>.
		/// The specified value cannot be less than <see cref="TimeSpan.Zero"/>.
		/// </summary>
		public TimeSpan AutoUpdateOffset
		{
			get
			{
				return this.GetTimeSpanValue(autoUpdateOffsetKeyName, DefaultAutoUpdateOffset);
			}
			set
			{
				// Zero is allowed, while a negative offset is rejected before anything is written.
				ArgumentCheck.GreaterOrEqual(value, TimeSpan.Zero, "value");

				this.SetValue(autoUpdateOffsetKeyName, value);
			}
		}

		/// <summary>
		/// Specifies if data refresh is by default enabled on historical connector streams.  The default value is
		/// stored in <see cref="DefaultEnableAutoUpdateConnectorStreams"/>.
		/// </summary>
		public bool EnableAutoUpdateConnectorStreams
		{
			get
			{
				return this.GetBooleanValue(enableAutoUpdateConnectorStreamsKeyName, DefaultEnableAutoUpdateConnectorStreams);
			}
			set
			{
				this.SetValue(enableAutoUpdateConnectorStreamsKeyName, value);
			}
		}
	}
}
