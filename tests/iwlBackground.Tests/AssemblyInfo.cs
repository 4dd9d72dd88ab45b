// The tests replace the process starter, listen on the fixed pipes and share the server settings of the user.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
