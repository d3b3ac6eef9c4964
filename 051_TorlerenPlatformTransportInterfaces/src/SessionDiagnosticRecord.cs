/*
 * Describes one session as a row of the diagnostic table, with settable fields that ToString
 * joins, tab-separated, in a fixed column order.
 */
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// One row of the session diagnostic table.
    /// </summary>
    public class SessionDiagnosticRecord : DiagnosticRecord
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public bool IsServer { get; set; }

        public ConnectionState State { get; set; }

        public string Remote { get; set; }

        public string SecurityDescription { get; set; }

        public MessageVersion MessageVersion { get; set; }

        public override string ToString()
        {
            // Columns run Name, Type, role, State, Remote, security, version; IsServer becomes the
            // word Server or Client, and null strings come out as empty columns.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", Name, Type, IsServer ? "Server" : "Client", State, Remote, SecurityDescription, MessageVersion);
        }
    }
}
