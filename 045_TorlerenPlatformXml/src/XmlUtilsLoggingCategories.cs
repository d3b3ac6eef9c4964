/*
 * Names the logging category the XML storer passes to Logger.
 */
namespace Torleren.Platform.Xml
{
    public class XmlUtilsLoggingCategories
    {
        public const string XmlUtils = "XmlUtils";
    }
}
