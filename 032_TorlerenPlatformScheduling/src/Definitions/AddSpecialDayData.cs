/*
 * Carries a request to add a special day: the category id, a name and the day. It also holds the
 * id of the day that gets created, which starts at -1 and stays publicly settable. ToString adds
 * all four values to the base action text.
 */
using Torleren.Platform.PSI;
using System.Text;
namespace Torleren.Platform.Scheduling.Definitions
{
    public class AddSpecialDayData : ActionData
    {
        public AddSpecialDayData(int categoryId, string name, Timestamp day)
            : base(ActionType.AddSpecialDay)
        {
            CategoryId = categoryId;
            Name = TrimNewLine(name);
            Day = day;
            // This is typically set after the action has been processed.
            SpecialDayId = -1;
        }

        public int CategoryId { get; private set; }

        public string Name { get; private set; }

        public Timestamp Day { get; private set; }

        /// <summary>
        /// Indicates the ID of the SpecialDay that was added.
        /// </summary>
        public int SpecialDayId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", CategoryId:");
            sb.Append(CategoryId);
            sb.Append(", Name:");
            sb.Append(Name);
            sb.Append(", Day:");
            // Day is appended as its raw long value, not as a formatted date.
            sb.Append((long)Day);
            sb.Append(", SpecialDayId:");
            sb.Append(SpecialDayId);
            return (sb.ToString());
        }
    }
}
