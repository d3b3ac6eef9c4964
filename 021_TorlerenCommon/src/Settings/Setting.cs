namespace Torleren.Common.Settings
{
	/// <summary>
	/// A generic implementation for creating a new setting.
	/// </summary>
	public class Setting<T> : ISetting
	{
		readonly string settingName;
		readonly T currentValue;

		public Setting(string settingName, T currentValue)
		{
			this.settingName = settingName;
			this.currentValue = currentValue;
		}

		/// <summary>
		/// Get the name of the setting. This can be used as a key.
		/// </summary>
		public string SettingName
		{
			get
			{
				return settingName;
			}
		}

		/// <summary>
		/// Get the setting value.
		/// </summary>
		public T CurrentValue
		{
			get
			{
				return currentValue;
			}
		}

		/// <summary>
		/// Converts the stored value with the invariant display format, so the result does not vary
		/// with the current culture.
		/// </summary>
		T1 ISetting.GetValue<T1>()
		{
			return (T1)ConvertHelper.ChangeType(currentValue, typeof(T1), Torleren.Common.Globalization.DisplayFormatInfo.InvariantDisplayFormat);
		}
	}
}
