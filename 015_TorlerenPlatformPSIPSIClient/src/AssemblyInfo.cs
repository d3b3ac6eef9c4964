using System.Runtime.CompilerServices;

// The wrappers are internal to the client; the tests make them as the client does.
[assembly: InternalsVisibleTo("OldPSI.Tests")]
