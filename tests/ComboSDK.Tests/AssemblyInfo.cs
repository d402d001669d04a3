using Xunit;

// The SDK keeps its state in singletons and the engine stand-in has one frame loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
