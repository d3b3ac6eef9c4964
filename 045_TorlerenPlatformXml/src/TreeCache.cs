using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Torleren.Platform.Xml
{
    /// <summary>
    /// This class is an in memory representation of hiearchial information.
    /// The class is opinionated in that all hierarchies must orginiate from a root element, which is a 
    /// <see cref="BranchType"/>. 
    ///
    /// The primary purpose of this class is to be able to store and retrieve a tree heirarchy 
    /// in a simple and consistent manner and store in persistent storage usnig <see cref="XmlSerializer"/> API.
    /// 
    /// This class has not been desingned for performance and currently not thread safe.
    /// </summary>
    public class TreeCache
    {
        public TreeCache()
        {
        }

        public TreeCache(BranchType root)
            : this()
        {
            this.Root = root;
        }

        public BranchType Root
        {
            get
            {
                return _root;
            }
            set
            {
                _root = value;
                BuildMaps();
            }
        }

        public IEnumerable<KeyValuePair<string, BranchType>> Branches
        {
            get
            {
                return _branchMap;
            }
        }

        public IEnumerable<KeyValuePair<string, LeafType>> Leaves
        {
            get
            {
                return _leafMap;
            }
        }

        /// <summary>
        /// Loads an XML file into the current object.
        /// This code uses the XmlSerialization API which works best when schema are not required.
        /// </summary>
        public void Load(Stream xmlStream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(BranchType));
            // Deserialize the data and read it from the instance.
            this.Root = (BranchType)ser.Deserialize(xmlStream);
        }

        /// <summary>
        /// This method persists the current data held by this object to the specified xml stream.
        /// This uses the basic <see cref="XmlSerializer"/> functionality.
        /// </summary>
        public void Persist(Stream xmlStream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(BranchType));
            // Serialize the data
            ser.Serialize(xmlStream, _root);
        }

        /// <summary>
        /// This helper method creates the xml format required for nodes to be used as lookups.
        /// If the parent path is null or empty then child name is return un-modified.
        /// </summary>
        public static string CreateChildPath(string parentPath, string childName)
        {
            return String.IsNullOrEmpty(parentPath) ? childName : String.Format("{0}.{1}", parentPath, childName);
        }

        /// <summary>
        /// This method returns a <see cref="BranchType"/> object from a hirearchial path.
        /// </summary>
        /// <returns>Root if the path is null or empty. Throws KeyNotFoundException if the path does not exist.</returns>
        public BranchType GetBranch(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return _root;
            }
            else
            {
                return _branchMap[path];
            }
        }

        /// <summary>
        /// This method returns a <see cref="LeafType"/> object from a heirarchial path.
        /// </summary>
        /// <returns>Throws KeyNotFoundException if the path does not exist.</returns>
        public LeafType GetLeaf(string path)
        {
            return _leafMap[path];
        }

        #region Internals

        private void BuildMaps()
        {
            _branchMap = new Dictionary<String, BranchType>();
            _leafMap = new Dictionary<String, LeafType>();
            ProcessBranch(null, _root);
        }

        private void ProcessBranch(String parentPath, BranchType parentBranch)
        {
            String path;
            if (parentBranch.Branch != null)
            {
                foreach (var childBranch in parentBranch.Branch)
                {
                    path = CreateChildPath(parentPath, childBranch.Name);
                    _branchMap.Add(path, childBranch);

                    // Process down one level
                    ProcessBranch(path, childBranch);
                }
            }

            if (parentBranch.Leaf != null)
            {
                foreach (var childLeaf in parentBranch.Leaf)
                {
                    path = CreateChildPath(parentPath, childLeaf.Name);
                    _leafMap.Add(path, childLeaf);
                }
            }
        }
        #endregion

        #region Members
        private BranchType _root;
        private Dictionary<String, BranchType> _branchMap;

        private Dictionary<String, LeafType> _leafMap;
        #endregion
    }

    #region Generated Strongly Typed Classes

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zallanex-electric.com/Platform/Xml/TreeCache/v1/")]
    [System.Xml.Serialization.XmlRootAttribute("Root", Namespace="http://www.zallanex-electric.com/Platform/Xml/TreeCache/v1/", IsNullable=false)]
    public class BranchType {
        
        private BranchType[] branchField;
        
        private LeafType[] leafField;
        
        private PropertyType[] propertyField;

        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute("Branch")]
        public BranchType[] Branch {
            get {
                return this.branchField;
            }
            set {
                this.branchField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Leaf")]
        public LeafType[] Leaf {
            get {
                return this.leafField;
            }
            set {
                this.leafField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Property")]
        public PropertyType[] Property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zallanex-electric.com/Platform/Xml/TreeCache/v1/")]
    public class LeafType {
        
        private PropertyType[] propertyField;

        private string nameField;

        private string typeField;
        
        [System.Xml.Serialization.XmlElementAttribute("Property")]
        public PropertyType[] Property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.zallanex-electric.com/Platform/Xml/TreeCache/v1/")]
    public class PropertyType {
        
        private string valueField;

        private string nameField;

        private string typeField;
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }

    #endregion
}
