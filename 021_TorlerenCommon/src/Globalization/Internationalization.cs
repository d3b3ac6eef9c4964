using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torleren.Common.Globalization
{
	/// <summary>
	/// Holds the fixed list of display languages the application offers, built once in the static
	/// constructor.
	/// </summary>
	public class Internationalization
	{
		#region Private Fields
	    private static readonly DisplayLanguageInfo[] supportedLanguages;
		#endregion // Private Fields
		
		#region Public Properties
		#region SupportedLanguages
		public static DisplayLanguageInfo[] SupportedLanguages
		{
			get
			{
				return supportedLanguages;
			}
		}
		#endregion // SupportedLanguages
		#endregion // Public Properties

		#region Constructors

		/// <summary>
		/// Static constructor.
		/// </summary>
		static Internationalization()
		{                     
		    // The order added here is the order of SupportedLanguages.
		    IList<DisplayLanguageInfo> languages = new List<DisplayLanguageInfo>();

			// NOTE: Languages need to be added here when they are supported.
			// Languages also need to be added to the respective project <Supported> node
			// in_globalization.xml for each resource directory (VelleliaData, VelleliaServer, etc.).
			//
			// English
			languages.Add(new DisplayLanguageInfo("en"));

			// German
			languages.Add(new DisplayLanguageInfo("de"));

			// French
			languages.Add(new DisplayLanguageInfo("fr"));

			// Chinese (Simplified)
			languages.Add(new DisplayLanguageInfo("zh-CHS"));

			// Portuguese (Brazil)
			languages.Add(new DisplayLanguageInfo("pt-BR"));

            // Spanish
            languages.Add(new DisplayLanguageInfo("es"));

            // Russian
            languages.Add(new DisplayLanguageInfo("ru"));

			// Debug-only languages---------------------------------------------------

			// All debug-only languages are to be added through the AddDebugLanguages method.

			addDebugLanguages(languages);

			// End Debug-only languages-----------------------------------------------

			supportedLanguages = languages.ToArray();
		}

		/// <summary>
		/// Because of Conditional, calls to this method are dropped entirely from non-DEBUG builds,
		/// so these languages appear only in debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		static private void addDebugLanguages(ICollection<DisplayLanguageInfo> languages)
		{
			// Japanese
			languages.Add(new DisplayLanguageInfo("ja"));

			// Portuguese
			languages.Add(new DisplayLanguageInfo("pt"));
		}

		#endregion // Constructors
	}
}
