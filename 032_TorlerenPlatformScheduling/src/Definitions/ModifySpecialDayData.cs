/*
 * Carries a rename of an existing special day: the target id and a new name, which passes through
 * the base TrimNewLine helper before it is stored. ToString appends the name and then the id to
 * the base action text.
 */
using System.Text;
namespace Torleren.Platform.Scheduling.Definitions
{
    public class ModifySpecialDayData : ActionData
    {
        public ModifySpecialDayData(int specialDayId, string name)
            : base(ActionType.ModifySpecialDay)
        {
            SpecialDayId = specialDayId;
            Name = TrimNewLine(name);
        }

        public string Name { get; private set; }

        public int SpecialDayId { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", Name:");
            sb.Append(Name);
            sb.Append(", SpecialDayId:");
            sb.Append(SpecialDayId);
            return (sb.ToString());
        }
    }
}
