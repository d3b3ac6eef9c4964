using Xunit;

// The program keeps its ini, log and master list in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
