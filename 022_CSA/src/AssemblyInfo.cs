using System.Runtime.CompilerServices;

// The tests play the kernel, which calls the module's entry points.
[assembly: InternalsVisibleTo("CSA.Tests")]
