using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// A product module: a reference assembly and its reporting point types.
	/// </summary>
	public class ModuleDescriptor
	{
		static readonly Dictionary<Assembly, ModuleDescriptor> modules = new Dictionary<Assembly, ModuleDescriptor>();
		readonly List<Type> reportingPointTypes = new List<Type>();

		ModuleDescriptor(Assembly assembly)
		{
			Assembly = assembly;
			string[] parts = assembly.GetName().Name.Split('.');
			Name = parts.Length > 1 ? parts[parts.Length - 2] : parts[0];
		}

		public Assembly Assembly { get; private set; }

		/// <summary>
		/// Gets the module name, such as "Knowledge" for Torleren.Vellelia.Knowledge.Server.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the module of a reporting point type, registering the type with it.
		/// </summary>
		public static ModuleDescriptor GetModuleDescriptor(Type reportingPointType)
		{
			lock (modules)
			{
				ModuleDescriptor module;
				if (!modules.TryGetValue(reportingPointType.Assembly, out module))
				{
					module = new ModuleDescriptor(reportingPointType.Assembly);
					modules.Add(reportingPointType.Assembly, module);
				}
				if (!module.reportingPointTypes.Contains(reportingPointType))
				{
					module.reportingPointTypes.Add(reportingPointType);
				}
				return module;
			}
		}

		/// <summary>
		/// Gets the module of a reporting point.
		/// </summary>
		public static ModuleDescriptor GetModuleDescriptor(Item reportingPoint)
		{
			return GetModuleDescriptor(reportingPoint.GetType());
		}

		public bool IsModuleReportingPointType(Type type)
		{
			return reportingPointTypes.Contains(type);
		}
	}
}
