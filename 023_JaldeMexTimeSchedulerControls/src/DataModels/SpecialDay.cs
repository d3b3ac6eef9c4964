using System;

namespace JaldeMex.TimeSchedulerControls.DataModels
{
    /// <summary>
    /// A special day of the runtime scheduler, in a category.
    /// </summary>
    public class SpecialDay
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime Day { get; set; }
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// A category of special days.
    /// </summary>
    public class SpecialDayCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
