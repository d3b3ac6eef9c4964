/*
 * Holds shared read-only string values for this namespace.
 */
namespace Torleren.Common
{
    public static class Constants
    {
        public static readonly string ItemLinkRecurseIdentifier = ".*";

        public static readonly string SandDockLicenseKey = "<sanddock-license-key>";
    }
}
