/*
 * Enums for upgrade outcomes and message severities; their members take default values counting up
 * from zero.
 */
using System.Runtime.CompilerServices;
using Torleren.Common;
using System.Xml.XPath;

namespace Torleren.Common.UpgradeServices
{
    public enum UpgradeResult
    {
        Failed,
        NotRequired,
        Successful
    }

    public enum UpgradeMessageLevel
    {
        /// <summary>
        /// Severity falls in declaration order, so CatastrophicError is 0 and Information is 3.
        /// </summary>
        CatastrophicError,
        Error,
        Warning,
        Information,
    }
}
