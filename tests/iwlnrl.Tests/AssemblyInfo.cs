// The tests replace the process starter and the translator and share the server settings of the user.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
