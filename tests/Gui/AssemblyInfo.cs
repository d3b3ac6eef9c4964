using Xunit;

// Mono's WinForms is not safe to drive from several threads at once, and the container is shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
