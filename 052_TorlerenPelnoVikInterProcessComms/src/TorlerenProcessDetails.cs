using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.PelnoVik.InterProcessComms
{
    /// <summary>
    /// Enumeration of Torleren processes
    /// </summary>
    public enum TorlerenProcessType
    {
        /// <summary>
        /// Unknown process
        /// </summary>
        None           = 0x0,
        /// <summary>
        /// Torleren32 instantiates the single process host that runs all components
        /// UI, IOServer, Alarm and Trend
        /// </summary>
        Torleren32       = 0x1,
        /// <summary>
        /// Process type identifying a data source server host. Its value 0x2 is unrelated to
        /// TorlerenComponentEnum.DataSourceServer (0x20): the two enums are numbered separately, so
        /// casting one to the other gives a different member. Existing values should keep their
        /// numbers if types are added, because stored or exchanged integers would otherwise map to
        /// the wrong type.
        /// </summary>
        DataSourceServer = 0x2
    }

    /// <summary>
    /// Enumeration of Torleren Process Components
    /// </summary>
    public enum TorlerenComponentEnum
    {
        /// <summary>
        /// Unknown component
        /// </summary>
        None                 = 0x00,
        /// <summary>
        /// UI Client component
        /// </summary>
        Client               = 0x1,
        /// <summary>
        /// UI Report component
        /// </summary>
        Report               = 0x2,
        /// <summary>
        /// Alarm component
        /// </summary>
        Alarm                = 0x4,
        /// <summary>
        /// Trend component
        /// </summary>
        Trend                = 0x8,
        /// <summary>
        /// IOServer component
        /// </summary>
        IOServer             = 0x10,
        /// <summary>
        /// DataSourceServer
        /// </summary>
        DataSourceServer     = 0x20
    }

    /// <summary>
    /// One component of a runtime process. Its text form, "Type:Name" (e.g. "IOServer:Cluster1.IOServer1"),
    /// is what a runtime process publishes in its "Torleren.Process.&lt;process id&gt;" global object, the
    /// components separated by commas.
    /// </summary>
    public class TorlerenComponent : IEquatable<TorlerenComponent>
    {
        public TorlerenComponent(string name, TorlerenComponentEnum type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Parses the text form; text without a known type prefix is a component of type None.
        /// </summary>
        public TorlerenComponent(string component)
        {
            Type = GetComponentType(component);
            int colon = component.IndexOf(':');
            Name = (Type == TorlerenComponentEnum.None || colon < 0) ? component.Trim() : component.Substring(colon + 1).Trim();
        }

        public string Name { get; private set; }

        public TorlerenComponentEnum Type { get; private set; }

        public static TorlerenComponentEnum GetComponentType(string component)
        {
            int colon = component.IndexOf(':');
            TorlerenComponentEnum type;
            if (colon > 0 && Enum.TryParse(component.Substring(0, colon).Trim(), true, out type) && Enum.IsDefined(typeof(TorlerenComponentEnum), type))
                return type;
            return TorlerenComponentEnum.None;
        }

        public bool Equals(TorlerenComponent other)
        {
            return other != null && other.Type == Type && string.Equals(other.Name, Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) { return Equals(obj as TorlerenComponent); }

        public override int GetHashCode() { return (Name ?? "").ToUpperInvariant().GetHashCode() ^ (int)Type; }

        public override string ToString() { return Type + ":" + Name; }
    }

    /// <summary>
    /// A runtime process: its cpu, its process id (0 while only configured) and its components.
    /// </summary>
    public class TorlerenProcessDetails
    {
        public TorlerenProcessDetails(int cpu, int processId, TorlerenProcessType processType)
        {
            Cpu = cpu;
            ProcessId = processId;
            ProcessType = processType;
            Components = new List<TorlerenComponent>();
        }

        public int Cpu { get; set; }

        public int ProcessId { get; set; }

        public TorlerenProcessType ProcessType { get; private set; }

        public List<TorlerenComponent> Components { get; private set; }

        public void AddComponent(TorlerenComponent component)
        {
            Components.Add(component);
        }

        /// <summary>
        /// The same process: same type and the same components, whatever their order.
        /// </summary>
        public bool IsMatchProcess(TorlerenProcessDetails other)
        {
            return other != null && other.ProcessType == ProcessType && other.Components.Count == Components.Count
                && Components.All(other.Components.Contains);
        }

        /// <summary>
        /// The published text form: the components separated by commas.
        /// </summary>
        public override string ToString() { return string.Join(",", Components); }
    }
}
