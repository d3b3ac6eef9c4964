using System;
using System.ComponentModel;

namespace Torleren.Common
{
    /// <summary>
    /// Specifies what type of <see cref="PersistenceTypeConverter"/> is used to supply type information
    /// for a <see cref="Persistence"/> Visual Sudio Designer.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PersistenceTypeConverterAttribute : Attribute
    {
        /// <summary>
        /// Default value used for this attribute, with no specified converter type.
        /// </summary>
        public static readonly PersistenceTypeConverterAttribute Default = new PersistenceTypeConverterAttribute();
        private readonly string converterTypeName;


        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceTypeConverterAttribute"/> class, 
        /// with no specified converter type.
        /// </summary>
        public PersistenceTypeConverterAttribute()
        {
            // The parameterless form uses an empty name, which the Default instance shares.
            converterTypeName = "";
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceTypeConverterAttribute"/> class, 
        /// given the assembly qualified converter type as a string.
        /// </summary>
        /// <param name="typeName">The fully qualified name of the converter type for the describing type.</param>
        public PersistenceTypeConverterAttribute(string typeName)
        {
            // A null type name is stored as given; GetHashCode will then throw.
            converterTypeName = typeName;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceTypeConverterAttribute"/> class, 
        /// given the assembly qualified converter type.
        /// </summary>
        /// <param name="type">The type of the converter type for the describing type.</param>
        public PersistenceTypeConverterAttribute(Type type)
        {
            // A null type throws NullReferenceException here, not ArgumentNullException.
            converterTypeName = type.AssemblyQualifiedName;
        }


        /// <summary>
        /// Gets the assembly qualified name of the converter.
        /// </summary>
        public string ConverterTypeName
        {
            get { return converterTypeName; }
        }


        /// <summary>
        /// Returns whether this object is equal to the given object.
        /// </summary>
        public override bool Equals(object obj)
        {
            PersistenceTypeConverterAttribute typeConverterAttribute = obj as PersistenceTypeConverterAttribute;
            // Equality compares converter names ordinally and case-sensitively, and GetHashCode
            // uses the same name, so the two stay consistent.
            return (typeConverterAttribute != null && typeConverterAttribute.ConverterTypeName == converterTypeName);
        }


        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            return converterTypeName.GetHashCode();
        }
    }
}
