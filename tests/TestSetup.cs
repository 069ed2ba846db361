using Xunit;

// The programs listen on fixed local ports and share the device folders: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
