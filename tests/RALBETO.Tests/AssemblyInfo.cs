using Xunit;

// The client's settings and paths are process-wide singletons, and the engine tests set windir: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
