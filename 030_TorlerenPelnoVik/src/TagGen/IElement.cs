using System;
using System.Collections.Generic;

namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// A named template element whose attributes are reached through the indexer by attribute name.
	/// </summary>
	internal interface IElement
	{	
		string          Name        { get; }		// The name of this element
		/// <summary>
		/// FullName depends on the parent chain, so it changes if the element is moved under
		/// another parent.
		/// </summary>
		string          FullName    { get; }		// the name prefixed with the fully qualified name of the parent (at least the root element always exists)		
    	List<string>    AttributeNames { get; } 
    	Content         this[string aName] { set; get; }
        void            AddAttribute(string aName, string aDefinition);		
		bool            IsFromTypeOf(Type aType);
	}
}
