using Xunit;

// Windows Forms tests share one UI thread: no two test classes run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
