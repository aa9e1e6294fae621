using Xunit;

// The engine stand-in keeps global state (scene, time, input): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
