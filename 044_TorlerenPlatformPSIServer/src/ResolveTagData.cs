/*
 * Bundles what is known about a tag resolved on one data source: the tag name, the data source
 * object with its priority, hash, online flag and peer state, and the tag's data type and property
 * ids. Values come only from the full constructor and are read-only afterwards, and the property
 * list is held by reference.
 */
namespace Torleren.Platform.PSI.Server
{
    using System.Collections.Generic;

    public class ResolveTagData
    {
        public ResolveTagData(
            string tagName,
            DataSource dataSource,
            short dataSourcePriority,
            int dataSourceHash,
            bool dataSourceOnline,
            PSI.PeerDataSourceState dataSourcePeerState,
            TypeDescriptor dataType,
            IList<PropertyId> properties)
        {
            this._tagName = tagName;
            // The priority, hash and online values stored next to this reference are plain
            // value-type copies, so they stay as passed even if the referenced data source changes
            // later.
            this._dataSource = dataSource;
            this._dataSourcePriority = dataSourcePriority;
            this._dataSourceHash = dataSourceHash;
            this._dataSourceOnline = dataSourceOnline;
            this._dataSourcePeerState = dataSourcePeerState;
            this._dataType = dataType;
            this._properties = properties;
        }

        /// <summary>
        /// Leaves every field at its default: null for the name, data source, data type and
        /// properties, zero for priority and hash, false for online, and the enum's default value
        /// for peer state.
        /// </summary>
        public ResolveTagData()
        {
        }

        public string TagName
        {
            get
            {
                return this._tagName;
            }
        }

        public DataSource DataSource
        {
            get
            {
                return this._dataSource;
            }
        }

        public short DataSourcePriority
        {
            get
            {
                return this._dataSourcePriority;
            }
        }

        public int DataSourceHash
        {
            get
            {
                return this._dataSourceHash;
            }
        }

        public bool DataSourceOnline
        {
            get
            {
                return this._dataSourceOnline;
            }
        }

        public PSI.PeerDataSourceState DataSourcePeerState
        {
            get
            {
                return this._dataSourcePeerState;
            }
        }

        public TypeDescriptor DataType
        {
            get
            {
                return this._dataType;
            }
        }

        public IList<PropertyId> Properties
        {
            get
            {
                return this._properties;
            }
        }

        private string _tagName;
        private short _dataSourcePriority;
        private int _dataSourceHash;
        private bool _dataSourceOnline;
        private PSI.PeerDataSourceState _dataSourcePeerState;
        private TypeDescriptor _dataType;
        private IList<PropertyId> _properties;
        private DataSource _dataSource;
    }
}
