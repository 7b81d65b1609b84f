using Xunit;

// The game keeps its state in statics (GlobalSettings, PlayerPrefs, the engine loop): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
