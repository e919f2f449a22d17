// The throttlers send from timer callbacks; sleeping tests running in parallel would delay them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
