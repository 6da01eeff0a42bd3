// The engine keeps its state in singletons, so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
