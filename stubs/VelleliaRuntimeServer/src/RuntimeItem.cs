// Stand-in for an item of the project that the Vellelia runtime server serves: its public
// methods are what clients invoke, its events what they subscribe to (see Project.Items.cs).
using System;
using System.Globalization;

namespace VelleliaRuntimeServer
{
	public sealed class RuntimeItem
	{
		readonly Project project;
		readonly Guid id;
		readonly string name;

		internal RuntimeItem(Project project, Guid id, string name)
		{
			this.project = project;
			this.id = id;
			this.name = name;
		}

		public event EventHandler Started;

		public event EventHandler Stopped;

		public event EventHandler ValueChanged;

		public string Name
		{
			get { return name; }
		}

		public bool IsRunning()
		{
			return project.IsRunning(id);
		}

		public string GetValue(string propertyName)
		{
			return project.GetValue(id, propertyName);
		}

		public void SetValue(string propertyName, string value)
		{
			project.SetValue(id, propertyName, value);
		}

		public void SetValue(string propertyName, double value)
		{
			SetValue(propertyName, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Adds the amount to the numeric value of the property and returns the new value.
		/// </summary>
		public double Add(string propertyName, double amount)
		{
			double value = double.Parse(GetValue(propertyName) ?? "0", CultureInfo.InvariantCulture) + amount;
			SetValue(propertyName, value);
			return value;
		}
	}
}
