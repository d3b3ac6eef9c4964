using System.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// Answers a module's view queries: which fields and filters a view has, and its data.
	/// </summary>
	public abstract class QueryEngine
	{
		protected QueryEngine(ModuleDescriptor module)
		{
			Module = module;
		}

		public ModuleDescriptor Module { get; private set; }

		public FieldDescriptorCollection GetFieldDescriptors(Item item)
		{
			FieldDescriptorCollection descriptors = new FieldDescriptorCollection();
			FillFieldDescriptors(item, descriptors);
			return descriptors;
		}

		/// <summary>
		/// Adds the fields of a view of the item: a reporting point's fields.
		/// </summary>
		public virtual void FillFieldDescriptors(Item item, FieldDescriptorCollection descriptors)
		{
			ReportingPoint point = item as ReportingPoint;
			if (point != null)
			{
				point.FillFieldDescriptors(descriptors);
			}
		}

		/// <summary>
		/// Gets the filters of a view of the item: the location and the filterable fields.
		/// </summary>
		public FilterDescriptorCollection GetFilterDescriptors(Item item)
		{
			FilterDescriptorCollection filters = new FilterDescriptorCollection();
			filters.Add(new FilterDescriptor(FieldConstants.InvariantDisplayName.Location, typeof(string)));
			ReportingPoint point = item as ReportingPoint;
			if (point != null && point.FieldsFolder != null)
			{
				foreach (Item child in point.FieldsFolder.Items)
				{
					FieldDefinition field = child as FieldDefinition;
					if (field != null && field.Filterable)
					{
						filters.Add(new FilterDescriptor(field.Name, field.DataType));
					}
				}
			}
			return filters;
		}

		/// <summary>
		/// Reads the data of a view.
		/// </summary>
		public abstract DataSet Query(Project project, ViewDescriptor viewDescriptor, FilterValues filterEntries, QueryFlags flags);
	}

	/// <summary>
	/// Reads a view's records through the module's data manager.
	/// </summary>
	public class StandardQueryEngine : QueryEngine
	{
		public StandardQueryEngine(ModuleDescriptor module) : base(module) { }

		public override DataSet Query(Project project, ViewDescriptor viewDescriptor, FilterValues filterEntries, QueryFlags flags)
		{
			DataSet data = DataRepository.GetDataRepository(project).GetDataManager(Module.Assembly).GetSamplesByFilter(Module, filterEntries, flags);
			if ((flags & QueryFlags.NoData) == QueryFlags.NoData)
			{
				data.Tables[0].Rows.Clear();
			}
			return data;
		}
	}
}
