using Xunit;

// The temp registry is shared by the whole process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
