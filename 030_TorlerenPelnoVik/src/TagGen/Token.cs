/*
 * Defines TokenType, numbering token kinds from 0 to 14, and LookupMode, choosing between key and
 * key-pattern lookup.
 */
namespace Torleren.PelnoVik.TagGen
{	
	public enum TokenType
	{                 
        Literal         = 0,
        Reference       = 1,
        ArrayReference  = 2,
        Number          = 3,
        Operator        = 4,            
        // Functions           
        // Function call is a reference followed by argument string               
        Split           = 5,
        ToProperty      = 6,
        SubString       = 7,      
        Join            = 8,     
        Select          = 9,      
        Concat          = 10,                  
        DataHash        = 11,                 
 	    Condition       = 12,
        Operation       = 13,
        /// <summary>
        /// None is 14, not 0, so an unassigned TokenType defaults to Literal rather than None.
        /// </summary>
        None			= 14
    }          
    public enum LookupMode
    {
        /// <summary>
        /// ByKey is 0, so an unset LookupMode is ByKey.
        /// </summary>
        ByKey,
        ByKeyPattern        
    }    
}
