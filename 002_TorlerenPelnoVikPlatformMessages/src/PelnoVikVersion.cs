/*
 * Reads the major version number of the executing assembly once, when the class initializes, and
 * exposes it as a static short.
 */
using System;
using System.Reflection;

namespace Torleren.PelnoVik.PlatformMessages
{
	[Serializable]
	static class PelnoVikVersion
	{
		public static readonly short   MajorVersion = GetMajorVersion();

		static short GetMajorVersion()
		{
			short major = 1;

			Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			System.Reflection.AssemblyName asmName = new System.Reflection.AssemblyName(asm.FullName);

			// The cast narrows an int, so a major version above 32767 would wrap.
			major = (short)(asmName.Version.Major);

			return major;
		}
	}
}
