using Xunit;

// The settings file, the messenger options and the post office folder are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
