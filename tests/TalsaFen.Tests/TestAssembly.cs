// MAUI's device APIs (FileSystem, Preferences, Connectivity) are process-wide, so tests that install a
// data folder must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
