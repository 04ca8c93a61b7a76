// the world of the engine stand-in is static: one test at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
