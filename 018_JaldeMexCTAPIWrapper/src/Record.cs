using System.Collections.Generic;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// One record of a table, its values in the order of the requested fields.
    /// </summary>
    public class Record
    {
        public Record(List<string> columns)
        {
            Columns = columns;
        }

        public List<string> Columns { get; private set; }
    }
}
