using Xunit;

// The engine stand-in is one static world (objects, frame loop, PlayerPrefs): tests that drive it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
