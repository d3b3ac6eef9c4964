using System;
using System.Collections.Generic;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
	/// <summary>
	/// Abstract base implementation of a PelnoVik RDB based ITagDefinitionSource.
	/// </summary>
	public abstract class RdbTagDefinitionSource : ServiceProviderDescriptor, ITagExistsCheckerAndResolver, IService
	{
		#region Private Member Variables
		private string torlerenIni;
		private string rdbName;

		private bool considerDatasourceName;

        /// <summary>
        /// Static but rebuilt by every constructor, so the last constructed instance replaces the
        /// table all instances share; every id in propertiesThatMatter needs an entry here or
        /// GetProperties throws.
        /// </summary>
        protected static Dictionary<PropertyId, TypeCode> propertyTypes;

		private Dictionary<TagReference, TagDefinition> definitions;
		private Dictionary<TagReference, string> tagDatasources;

        private const string torlerenIniProperty = "TorlerenIni";

        /// <summary>
        /// These two ids are typed here although no pair in the local variable source maps to them.
        /// </summary>
        private const PropertyId additionalStringPropertyId = (PropertyId)5001;
        private const PropertyId additionalDoublePropertyId = (PropertyId)50;

        protected List<PropertyStringIdPair> propertiesThatMatter;

		private EventHandler<TagEventArgs> tagDefinitionChanged;
		private EventHandler<TagEventArgs> tagDefinitionDeleted;

		private TagReference[] references;
		#endregion

		#region Abstract Methods
		/// <summary>
		/// Derived classes of C<see cref="RdbTagDefinitionSource"/> must implement this method. It
		/// converts from the database containing the current record to a <see cref="TagReference"/>.
		/// </summary>
		/// <param name="w">The wrapper to retrieve information from.</param>
		/// <returns>A TagReference object for the current database record.</returns>
		protected abstract TagReference GetName(RuntimeDatabaseWrapper w);

		/// <summary>
		/// Derived classes of C<see cref="RdbTagDefinitionSource"/> must implement this method. It
		/// converts from the database containing the current record to a <see cref="TypeDescriptor"/>.
		/// </summary>
		/// <param name="w">The wrapper to retrieve information from</param>
		/// <returns>A TypeDescriptor object for the current database record.</returns>
		protected abstract TypeDescriptor GetType(RuntimeDatabaseWrapper w);

		/// <summary>
		/// Some RDBs may have tags with special properties that cannot be retrieved simply using the
		/// table containing the tag data. For example, the Unit and Local Variable Tag tables
		/// provide special scaling properties in the "FORMAT" field.
		/// </summary>
		/// <param name="w">The wrapper to retrieve information from.</param>
		/// <returns>An additional list of tag properties that need to be added to the definition.</returns>
		protected abstract List<TagProperty> GetSpecialProperties(RuntimeDatabaseWrapper w);

		/// <summary>
		/// Derived classes of C<see cref="RdbTagDefinitionSource"/> must implement this method to
		/// make sure the properties are set in a valid way or remove invalid ones.
		/// </summary>
		/// <param name="properties">A list of properties of the tag.</param>
		protected abstract void CheckPropertiesValidity(List<TagProperty> properties);

		/// <summary>
		/// Derived classes of C<see cref="RdbTagDefinitionSource"/> return the datasource name
		/// of the current record.
		/// </summary>
		/// <param name="w">The wrapper to retrieve information from.</param>
		/// <returns>The datasource name for this tag.</returns>
		protected abstract string GetDatasourceName(RuntimeDatabaseWrapper w);
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new <see cref="RdbTagDefinitionSource"/> object.
		/// </summary>
		/// <param name="rdbName">The RDB name this class reads the tags from.</param>
		/// <param name="considerDatasourceName">Indicates whether the datasource should be a part of the querry.</param>
		public RdbTagDefinitionSource(string rdbName, bool considerDatasourceName)
		{
			// Each id can be added only once; a duplicate key here would throw from the
			// constructor.
			propertyTypes = new Dictionary<PropertyId, TypeCode>();
			propertyTypes.Add(additionalStringPropertyId, TypeCode.String);
			propertyTypes.Add(additionalDoublePropertyId, TypeCode.Double);
			propertyTypes.Add(ExtendedPropertyIds.Comment, TypeCode.String);
			propertyTypes.Add(ExtendedPropertyIds.SCADARangeHigh, TypeCode.Double);
			propertyTypes.Add(ExtendedPropertyIds.SCADARangeLow, TypeCode.Double);
			propertyTypes.Add(NumericFormatIds.FormatPropertyID, TypeCode.Int32);
			propertyTypes.Add(ExtendedPropertyIds.EngineeringRangeHigh, TypeCode.Double);
			propertyTypes.Add(ExtendedPropertyIds.EngineeringRangeLow, TypeCode.Double);
			propertyTypes.Add(ExtendedPropertyIds.EngineeringUnits, TypeCode.String);

			this.rdbName = rdbName;
			this.considerDatasourceName = considerDatasourceName;

			definitions = new Dictionary<TagReference, TagDefinition>();
			tagDatasources = new Dictionary<TagReference, string>();

			propertiesThatMatter = new List<PropertyStringIdPair>();
		}
		#endregion

		#region ITagExistsCheckerAndResolver Public Methods
		/// <summary>
		/// Checks whether the specified tag exists.
		/// </summary>
		/// <param name="reference">The path to the tag to check.</param>
		/// <returns>Returns <c>true</c> if the tag exists, or <c>false</c> otherwise.</returns>
		public bool TagExists(TagReference reference)
		{
			// A source that keys tags by datasource answers only through the overload that takes
			// one, so a lookup without a datasource always reports the tag as missing.
			if (considerDatasourceName)
			{
				return false;
			}

			return definitions.ContainsKey(reference);
		}

		/// <summary>
		/// Checks whether the specified tag exists.
		/// </summary>
		/// <param name="reference">The path to the tag to check.</param>
		/// <param name="datasource">The datasource the tag is registered with.</param>
		/// <returns>Returns <c>true</c> if the tag exists, or <c>false</c> otherwise.</returns>
		public bool TagExists(TagReference reference, string datasource)
		{
			if (considerDatasourceName)
			{
				// A tag with no recorded datasource, because its name was empty at load time,
				// never matches when datasources are considered.
				if (!tagDatasources.ContainsKey(reference) || tagDatasources[reference] != datasource)
				{
					return false;
				}
			}

			return definitions.ContainsKey(reference);
		}

		/// <summary>
		/// Retrieves the definition of the specified tag.
		/// </summary>
		/// <param name="reference">The path to the tag to check.</param>
		/// <returns>
		/// Returns a <see cref="TagDefinition"/> object for the specified tag, or 
		/// <c>null</c> if the definition could not be retrieved.
		/// </returns>
		public TagDefinition GetTagDefinition(TagReference reference)
		{
			// Same rule as TagExists: a datasource-keyed source needs the datasource to resolve a
			// definition.
			if (considerDatasourceName)
			{
				return null;
			}

			if (definitions.ContainsKey(reference))
			{
				return definitions[reference];
			}

			return null;
		}

		/// <summary>
		/// Retrieves the definition of the specified tag.
		/// </summary>
		/// <param name="reference">The path to the tag to check.</param>
		/// <param name="datasource">The datasource the tag is registered with.</param>
		/// <returns>
		/// Returns a <see cref="TagDefinition"/> object for the specified tag, or 
		/// <c>null</c> if the definition could not be retrieved.
		/// </returns>
		public TagDefinition GetTagDefinition(TagReference reference, string datasource)
		{
			if (considerDatasourceName)
			{
				if (!tagDatasources.ContainsKey(reference) || tagDatasources[reference] != datasource)
				{
					return null;
				}
			}

			if (definitions.ContainsKey(reference))
			{
				return definitions[reference];
			}

			return null;
		}

		/// <summary>
		/// Adds an event handler, to be called when the definition of a tag has been
		/// modified.
		/// </summary>
		/// <remarks>
		/// The event argument provided with the event specifies the reference to
		/// the tag for which the definition was changed. Both the initial and modified
		/// definition are specified in the event argument, to make it easy for event
		/// subscribers to determine the actual modifications that were made.
		/// </remarks>
		public event EventHandler<TagEventArgs> OnTagDefinitionChange
		{
			add
			{
				tagDefinitionChanged += value;
			}
			remove
			{
				tagDefinitionChanged -= value;
			}
		}

		/// <summary>
		/// Adds an event hander, to be called when a tag has been deleted.
		/// </summary>
		/// <remarks>
		/// The event argument provided with the event specifies the reference to
		/// the tag that was deleted. The last known definition of the tag is also
		/// specified.
		/// </remarks>
		public event EventHandler<TagEventArgs> OnTagDefinitionDeletion
		{
			add
			{
				tagDefinitionDeleted += value;
			}
			remove
			{
				tagDefinitionDeleted -= value;
			}
		}
		#endregion

		#region IService Members
		/// <summary>
		/// Initialises the service. Creates a Dictionary of <see cref="TagReference"/> to 
		/// <see cref="TagDefinition"/> for all tags in the Torleren RDB of name and type :
		/// <see cref="rdbName"/>.
		/// </summary>
		public void InitialiseService()
		{
			LoadDefinitions();

			// The listing is a snapshot taken once after loading; tags added to the RDB later
			// never appear in it or in the lookups.
			references = new TagReference[definitions.Count];
			definitions.Keys.CopyTo(references, 0);
		}

		/// <summary>
		/// Finalizes the service.
		/// </summary>
		public void FinaliseService()
		{
        }


		/// <summary>
		/// Returns the state of the service.
		/// </summary>
		/// <returns>A <see cref="ServiceState"/> on how the service should behave.</returns>
		public ServiceState ServiceState
		{
			get
			{
				// This will instantiate the service but will not call FinaliseService. It will
				// call InitialiseService, however only when a service provider is requested.
				return ServiceState.Static;
			}
		}

        /// <summary>
        /// Sets the path to the Torleren.INI file for accessing the RDB.
        /// </summary>
        [ServiceProperty(torlerenIniProperty, IsRequired = true)]
        public string TorlerenINI
        {
            set
            {
                this.torlerenIni = value;
            }
        }
        #endregion

		#region ITagReferenceResolver Members
		/// <summary>
		/// Get a listing of all tags available.
		/// </summary>
		/// <remarks>The data about these paths is loaded at initialisation time. This means
		/// that any tags defined after initialisation will not show.</remarks>
		/// <remarks>
		/// A TagReference can be created from any of these paths safely.
		/// </remarks>
		/// <value>A fixed list of tag paths using with this start.</value>
		public TagReference[] TagReferences
		{
			get { return references; }
		}
		#endregion

		#region Protected Functions
		/// <summary>
		/// This function reads the Torleren RDB of name and type specified in the constructor and
		/// creates a <see cref="TagDefinition"/> for each record to store in a Dictionary for quick lookups.
		/// </summary>
		protected void LoadDefinitions()
		{
			// The runtime configuration has to be initialised with the INI path before any RDB can
			// be opened, so the TorlerenINI property must be set before InitialiseService runs.
			RuntimeConfigurationWrapper.Initialise(torlerenIni, "");
			RuntimeDatabaseWrapper w;

			w = new RuntimeDatabaseWrapper(rdbName);
			if (w.Open())
			{
				if (w.GetFirstRecord())
				{
					do
					{
						try
						{
							// Any exception from reading, parsing or validating one record drops
							// just that record and moves on to the next.
							TagReference reference = GetName(w);
							TypeDescriptor type = GetType(w);
							List<TagProperty> properties = GetProperties(w, propertiesThatMatter);
							TagDefinition definition = new TagDefinition(reference, type, properties);
							// A later record with the same name silently replaces the earlier
							// definition.
							definitions[reference] = definition;
							if (considerDatasourceName)
							{
								string datasource = GetDatasourceName(w);
								// An empty datasource name is not stored, so such a tag cannot be
								// found through the datasource-aware overloads.
								if (datasource != "")
								{
									tagDatasources[reference] = datasource;
								}
							}
						}
						catch
						{
							// There may be some special type of tag that is not fully
							// supported, e.g. C3 thread tags.
						}
					} while (-1 != w.GetNextRecord());
				}
				w.Close();
			}
		}

		/// <summary>
		/// Builds the tag's properties in a fixed order: the mapped fields first, then the special
		/// properties, and only then the validity check, so the check sees both sets.
		/// </summary>
		protected List<TagProperty> GetProperties(
			RuntimeDatabaseWrapper w,
			List<PropertyStringIdPair> map)
		{
			List<TagProperty> properties = new List<TagProperty>();
			foreach (PropertyStringIdPair m in map)
			{
				// The value is parsed with the type registered for its id; unparsable text throws,
				// which makes LoadDefinitions skip the whole tag.
				string propertyString = w.GetFieldValue(m.PropertyString).Trim();
                TagProperty property = new TagProperty(
                    m.PropertyId,	
					IPSIValue.ParsePSIValue(
						propertyTypes[m.PropertyId], 
                        propertyString, null));
				properties.Add(property);
			}

			List<TagProperty> specialProperties = GetSpecialProperties(w);

			// A derived class may return null to mean it has no special properties.
			if (specialProperties != null)
			{
				properties.AddRange(specialProperties);
			}

			CheckPropertiesValidity(properties);

			return properties;
		}
		#endregion
	}
}
