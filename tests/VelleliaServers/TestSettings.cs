using Xunit;

// Mono 6.8 crashes now and then (SIGSEGV in assembly loading) when test classes load assemblies
// from several threads at once, so the tests of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
