// The game keeps its state in statics (the scene, the settings and content tables), as Unity does: tests run one at a time.
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
