using System;
using System.Collections.ObjectModel;

namespace Torleren.Vellelia.Plant2Business.Mapping
{
    /// <summary>An activity that reads from one adapter and writes to another.</summary>
    public interface IMapping
    {
        IAdapter GetSourceAdapter();
        IAdapter GetTargetAdapter();
    }

    /// <summary>An activity that holds a schema of fields.</summary>
    public interface IAdapter
    {
        string Name { get; }
        Guid AdapterGuid { get; }
        AdapterFieldCollection AdapterFields { get; }
    }

    /// <summary>Maps a field of the source adapter to a field of the target adapter, by name.</summary>
    [Serializable]
    public class FieldMapping
    {
        [NonSerialized]
        private IMapping mappingActivity;

        public FieldMapping()
        {
        }

        public FieldMapping(string source, string target)
        {
            Source = source;
            Target = target;
        }

        public string Source { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }

        /// <summary>The source adapter's field named Source, or null.</summary>
        public AdapterField SourceField
        {
            get { return find(mappingActivity != null ? mappingActivity.GetSourceAdapter() : null, Source); }
        }

        /// <summary>The target adapter's field named Target, or null.</summary>
        public AdapterField TargetField
        {
            get { return find(mappingActivity != null ? mappingActivity.GetTargetAdapter() : null, Target); }
        }

        internal void SetMappingActivity(IMapping mapping)
        {
            mappingActivity = mapping;
        }

        private static AdapterField find(IAdapter adapter, string name)
        {
            AdapterFieldCollection fields = adapter != null ? adapter.AdapterFields : null;
            return fields != null ? fields[name] : null;
        }
    }

    /// <summary>The field mappings of one mapping activity.</summary>
    [Serializable]
    public class FieldMappingCollection : Collection<FieldMapping>
    {
        public FieldMappingCollection()
        {
        }

        public FieldMappingCollection(string activityName)
        {
            ActivityName = activityName;
        }

        /// <summary>The name of the mapping activity that the mappings belong to.</summary>
        public string ActivityName { get; set; }

        /// <summary>Links each mapping to the activity whose adapters resolve its fields.</summary>
        public void SetMappingActivity(IMapping mapping)
        {
            foreach (FieldMapping fieldMapping in this)
            {
                fieldMapping.SetMappingActivity(mapping);
            }
        }
    }

    /// <summary>The columns of an input table that hold a runtime sample's time, value and quality.</summary>
    [Serializable]
    public class RuntimeDataFieldMappings : Torleren.Vellelia.Plant2Business.Common.Interfaces.IRuntimeDataFieldMappings
    {
        public string DateTimeColumn { get; set; }
        public string ValueColumn { get; set; }
        public string QualityColumn { get; set; }
    }
}
