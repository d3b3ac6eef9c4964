using System;

namespace Torleren.Common
{
	/// <summary>
	/// Provides application code build type information.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class BuildTypeAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BuildTypeAttribute"/> class.
		/// </summary>
		public BuildTypeAttribute()
		{
			// With no arguments the build is Release and the expiry is the maximum number of
			// ticks, which in practice means no expiry.
			this.BuildType = BuildType.Release;
			// needs to be set to MaxValue instead of an actual DateTime as DateTime is not a valid Attribute constructor
			// value
			ExpirationDateTicks = DateTime.MaxValue.Ticks;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BuildTypeAttribute"/> class.
		/// </summary>
		/// <param name="buildType">should the software stop working at a certain date?</param>
		/// <param name="expirationDateTicks">The time at which the code ceases execution.</param>
		public BuildTypeAttribute(BuildType buildType, long expirationDateTicks)
		{
			this.BuildType = buildType;
			// Ticks are taken as given. Because attribute arguments must be constants, the date is
			// passed as a long.
			this.ExpirationDateTicks = expirationDateTicks;
		}

		/// <summary>
		/// Should the software stop working at a certain date?
		/// </summary>
		public BuildType BuildType { get; private set; }

		/// <summary>
		/// The time at which the code ceases execution.
		/// </summary>
		public long ExpirationDateTicks { get; private set; }
	}
}
