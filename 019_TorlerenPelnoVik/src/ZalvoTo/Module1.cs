using System;
using System.Drawing;
using System.IO;

namespace Torleren.PelnoVik.ZalvoTo
{
    internal partial class Module1
    {
        /// <summary>
        /// The full path of a file named relative to the folder of this module, as the Identity
        /// file and the files it names are. Backslashes in the name separate folders.
        /// </summary>
        internal static String GetFullFilePath(String relativePath)
        {
            String folder = Path.GetDirectoryName(typeof(Module1).Assembly.Location);
            return Path.Combine(folder, relativePath.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The colour used when the RGB text for the background or the text of the splash screen
        /// cannot be used.
        /// </summary>
        internal static ValueType SetDefaultValueForColor(Int32 colorIdentifier)
        {
            return colorIdentifier == SplashScreenZallanex.BackgroundColorId ? Color.White : Color.Black;
        }
    }
}
