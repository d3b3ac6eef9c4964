using Xunit;

// Mono 6.8 crashes now and then when test classes load assemblies and drive WinForms from several
// threads at once, so the tests of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
