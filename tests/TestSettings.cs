using Xunit;

// Several jobs share one engine context and one cache folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
