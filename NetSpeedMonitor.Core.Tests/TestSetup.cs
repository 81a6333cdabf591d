using Xunit;

// Loc is a process-wide singleton and the logger writes one shared file, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
