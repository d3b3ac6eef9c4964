using System;	

namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// Adding an element does not reject duplicates by itself, so validation has to prevent them
	/// beforehand.
	/// </summary>
	internal interface IParentElement
	{		
		// validation must check that duplicate elements cannot be added
		void        AddElement(Element anElement);		
		string      GetFullName();        
		bool        IsTypeOf(Type aType);
	}
}
