/*
 * Declares native entry points: one reads an ini file path from a helper DLL into a
 * caller-supplied buffer, the other is the Win32 ini value reader.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Torleren.PelnoVik.TagGen
{
	class NativeMethods
	{
		/// <summary>
		/// Equals the Windows MAX_PATH length, a fitting buffer capacity for file paths.
		/// </summary>
		public const int MaxPath = 260;

		/// <summary>
		/// aCapacity should match the StringBuilder's capacity; strings are marshalled as ANSI with
		/// the cdecl convention.
		/// </summary>
		[DllImport("CiDebugHelp.dll", EntryPoint = "GetTorlerenIniFilePath", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetTorlerenIniFilePath(StringBuilder anIniFilePath, int aCapacity);

		/// <summary>
		/// Copies the key's value, or def when it is missing, into retVal up to size characters,
		/// and returns the number copied.
		/// </summary>
		[DllImport("kernel32")]
		public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
	}
}
