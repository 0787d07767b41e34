using Xunit;

// Gtk is driven from one thread at a time, so the test classes run one after another.
[assembly: CollectionBehavior (DisableTestParallelization = true)]
