using System.Runtime.CompilerServices;

// The C++ module support classes (ModuleSupport) serve the other mixed module built here, DSServers.
[assembly: InternalsVisibleTo("Torleren.PelnoVik.DSServers")]
