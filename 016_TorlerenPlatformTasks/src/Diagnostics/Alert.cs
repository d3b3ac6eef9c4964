/*
 * Holds one alert as plain data: its level, title, source and description.
 */
namespace Torleren.Platform.Tasks.Diagnostics
{
    public class Alert
    {
        public AlertLevel Level { get; set; }

        public string Title { get; set; }

        public string Source { get; set; }

        public string Description { get; set; }
    }
}
