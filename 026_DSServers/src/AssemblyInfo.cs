using System.Runtime.CompilerServices;

// The tests play the IO server, which calls the module's entry points.
[assembly: InternalsVisibleTo("DSServers.Tests")]
