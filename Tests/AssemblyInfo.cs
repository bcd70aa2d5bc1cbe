using Xunit;

// The parts keep their state in static classes (DS, MT, AppDataStore), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
