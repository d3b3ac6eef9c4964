/*
 * Reads the executing assembly's major version once, at static initialization, and exposes it as
 * an Int16.
 */
using System;

namespace Torleren.Platform
{
    [Serializable]
    internal static class PlatformVersion
    {

        public static readonly Int16 MajorVersion = GetMajorVersion();

        private static Int16  GetMajorVersion()
        {
            Int16 Result = 1;
            System.Reflection.Assembly Assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName AssemblyName = new System.Reflection.AssemblyName(Assembly.FullName);

            // Major is an int, and the cast keeps only its low 16 bits.
            Result = (Int16)AssemblyName.Version.Major;

            return Result;
        }
    }
}
