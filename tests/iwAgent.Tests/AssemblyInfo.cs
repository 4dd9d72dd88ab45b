// The tests share the agent's pipes, the loopback port and the user's settings.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
