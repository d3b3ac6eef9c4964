/*
 * Supplies the test jobs' tag definitions and stored values as plug-in services. DefinitionSource
 * answers existence and definition lookups from a static dictionary that tests fill with Define,
 * and it raises a change or deletion event when Change is called. ValueStore keeps tag values in a
 * static dictionary keyed by datasource and tag name, and DefinitionSourcePlugin declares both
 * services for the plug-in host. Because the dictionaries are static, every instance in a domain
 * shares them, so tests fill them inside their job's domain.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.DatasourceDevelopmentKit;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;

namespace Datasources
{
    /// <summary>
    /// Tag definitions and stored values of the job's own: a checker and resolver, and a value
    /// storer, as the runtime's other plug-ins provide them.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(ITagExistsCheckerAndResolver))]
    public class DefinitionSource : ServiceProviderDescriptor, ITagExistsCheckerAndResolver
    {
        /// <summary>
        /// Keys are compared without regard to case, so Level, level and LEVEL are one definition,
        /// and Define overwrites an existing name.
        /// </summary>
        internal static readonly Dictionary<string, TagDefinition> Definitions = new Dictionary<string, TagDefinition>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Level: raw 0..4095 on 0..100 engineering units, deadband 1 % of the raw span.
        /// </summary>
        internal static void DefineLevel()
        {
            Define("Level", TypeCode.Double,
                new TagProperty(PropertyId.PSI_PROP_SCALING_RAW_LOW, new PSIValue<double>(0)),
                new TagProperty(PropertyId.PSI_PROP_SCALING_RAW_HIGH, new PSIValue<double>(4095)),
                new TagProperty(PropertyId.PSI_PROP_SCALING_ENG_LOW, new PSIValue<double>(0)),
                new TagProperty(PropertyId.PSI_PROP_SCALING_ENG_HIGH, new PSIValue<double>(100)),
                new TagProperty(PropertyId.PSI_PROP_VALUE_DEADBAND, new PSIValue<double>(1)),
                new TagProperty(PropertyId.PSI_PROP_FORMAT_STRING, new PSIValue<string>("###.#")),
                new TagProperty(PropertyId.PSI_PROP_PRECISION, new PSIValue<int>(1)));
        }

        internal static void Define(string name, TypeCode type, params TagProperty[] properties)
        {
            List<TagProperty> all = new List<TagProperty>(properties);
            // A definition without a format string gets an empty one, so every definition carries
            // that property, while Level keeps its own ###.#.
            if (!all.Exists(p => p.Id == PropertyId.PSI_PROP_FORMAT_STRING))
                all.Add(new TagProperty(PropertyId.PSI_PROP_FORMAT_STRING, new PSIValue<string>("")));
            Definitions[name] = new TagDefinition(new TagReference(name), new TypeDescriptor(type, 1), all);
        }

        public bool TagExists(TagReference reference)
        {
            // Only the tag name is looked up and the cluster is ignored, so a reference to
            // Cluster1 and level finds Level; the datasource overloads below ignore the datasource
            // too.
            return Definitions.ContainsKey(reference.TagName);
        }

        public bool TagExists(TagReference reference, string datasource)
        {
            return TagExists(reference);
        }

        public TagDefinition GetTagDefinition(TagReference reference)
        {
            TagDefinition definition;
            // A missing name leaves definition null, and that null is what the caller gets.
            Definitions.TryGetValue(reference.TagName, out definition);
            return definition;
        }

        public TagDefinition GetTagDefinition(TagReference reference, string datasource)
        {
            return GetTagDefinition(reference);
        }

        /// <summary>
        /// Tells the datasources that a definition changed or went.
        /// </summary>
        internal void Change(string name, bool deleted)
        {
            // Deletion and change go to separate events, and nothing is raised when the chosen
            // event has no handler.
            EventHandler<TagEventArgs> handler = deleted ? OnTagDefinitionDeletion : OnTagDefinitionChange;
            if (handler != null)
                handler(this, new TagEventArgs(new TagReference(name)));
        }

        public event EventHandler<TagEventArgs> OnTagDefinitionChange;

        public event EventHandler<TagEventArgs> OnTagDefinitionDeletion;

        public void InitialiseService()
        {
        }

        public void FinaliseService()
        {
        }

        public ServiceState ServiceState
        {
            get { return ServiceState.Running; }
        }
    }

    [ServiceImplementer, ImplementsService(typeof(ITagValueStorer))]
    public class ValueStore : ServiceProviderDescriptor, ITagValueStorer
    {
        internal static readonly Dictionary<string, TagValue> Values = new Dictionary<string, TagValue>();

        public TagValue Read(TagDefinition definition, string datasource)
        {
            TagValue value;
            // Keys take the form datasource/tag name, such as Mem/Level; the tag name comes from
            // the definition, so its casing follows Define rather than the lookup. A missing key
            // returns the type's default value.
            Values.TryGetValue(datasource + "/" + definition.Reference.TagName, out value);
            return value;
        }

        public bool Write(TagDefinition definition, string datasource, TagValue value)
        {
            // Every write is accepted and replaces any earlier value under its key.
            Values[datasource + "/" + definition.Reference.TagName] = value;
            return true;
        }

        public void InitialiseService()
        {
        }

        public void FinaliseService()
        {
        }

        public ServiceState ServiceState
        {
            get { return ServiceState.Running; }
        }
    }

    [Plugin]
    [ProvidesService(typeof(ITagExistsCheckerAndResolver))]
    [ProvidesService(typeof(ITagValueStorer))]
    public class DefinitionSourcePlugin : DefaultPlugin
    {
    }
}
